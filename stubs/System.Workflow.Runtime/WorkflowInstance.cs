// Stand-in for System.Workflow.Runtime.WorkflowInstance: one run of a workflow. Start runs it in the
// calling thread until it completes or waits for an event; EnqueueItem delivers an event and, once
// started, resumes the run.
using System.Workflow.ComponentModel;

namespace System.Workflow.Runtime
{
    public sealed class WorkflowInstance
    {
        private readonly WorkflowExecutor executor;
        private bool started;

        internal WorkflowInstance(WorkflowExecutor executor)
        {
            this.executor = executor;
        }

        public Guid InstanceId { get { return executor.InstanceId; } }

        public Activity GetWorkflowDefinition()
        {
            return executor.Root;
        }

        public void Start()
        {
            if (started) throw new InvalidOperationException("The workflow instance has already been started.");
            started = true;
            executor.Run();
        }

        public void EnqueueItem(IComparable queueName, object item)
        {
            executor.Queues.Deliver(queueName, item);
            if (started && executor.Root.ExecutionStatus != ActivityExecutionStatus.Closed)
                executor.Run();
        }
    }
}
