// Stand-in for System.Workflow.Runtime.WorkflowEnvironment: the workflow instance running on this
// thread.
namespace System.Workflow.Runtime
{
    public static class WorkflowEnvironment
    {
        [ThreadStatic]
        private static Guid current;

        public static Guid WorkflowInstanceId { get { return current; } }

        internal static Guid CurrentInstanceId
        {
            get { return current; }
            set { current = value; }
        }
    }
}
