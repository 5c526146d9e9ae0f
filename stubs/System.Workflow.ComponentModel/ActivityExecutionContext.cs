// Stand-in for System.Workflow.ComponentModel.ActivityExecutionContext: what an executing activity is
// given: the workflow instance's services and queues, and the running of child activities (in line; a
// child still Executing makes its parent wait too, and a later run resumes it).
using System.Workflow.Runtime;

namespace System.Workflow.ComponentModel
{
    public sealed class ActivityExecutionContext
    {
        private readonly WorkflowExecutor executor;

        internal ActivityExecutionContext(Activity activity, WorkflowExecutor executor)
        {
            Activity = activity;
            this.executor = executor;
        }

        public Activity Activity { get; private set; }

        public T GetService<T>()
        {
            return (T)GetService(typeof(T));
        }

        public object GetService(Type serviceType)
        {
            return executor.GetService(serviceType);
        }

        public ActivityExecutionStatus ExecuteActivity(Activity activity)
        {
            return executor.Execute(activity);
        }
    }
}
