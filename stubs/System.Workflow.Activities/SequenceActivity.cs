// Stand-in for System.Workflow.Activities.SequenceActivity: runs its children one after another.
using System.Workflow.ComponentModel;

namespace System.Workflow.Activities
{
    public class SequenceActivity : CompositeActivity
    {
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            // Children run one after another inside this call here. The library's SequenceActivity
            // instead schedules each child only after the one before it has closed.
            foreach (Activity child in Activities)
                if (executionContext.ExecuteActivity(child) != ActivityExecutionStatus.Closed)
                    return ActivityExecutionStatus.Executing;
            return ActivityExecutionStatus.Closed;
        }
    }
}
