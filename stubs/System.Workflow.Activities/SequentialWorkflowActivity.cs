// Stand-in for System.Workflow.Activities.SequentialWorkflowActivity: the root of a sequential workflow.
namespace System.Workflow.Activities
{
    public class SequentialWorkflowActivity : SequenceActivity
    {
    }
}
