// Stand-in for System.Workflow.Activities.HandleExternalEventActivity: waits for the host's event
// (delivered to the instance's queue named EventName), then hands its data to OnInvoked and the Invoked
// handlers.
using System.Workflow.ComponentModel;
using System.Workflow.Runtime;

namespace System.Workflow.Activities
{
    public class HandleExternalEventActivity : Activity
    {
        public CorrelationToken CorrelationToken { get; set; }
        public string EventName { get; set; }
        public Type InterfaceType { get; set; }

        public event EventHandler<ExternalDataEventArgs> Invoked;

        protected virtual void OnInvoked(EventArgs e)
        {
        }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            WorkflowQueuingService queues = executionContext.GetService<WorkflowQueuingService>();
            WorkflowQueue queue = queues.CreateWorkflowQueue(EventName, false);
            if (queue.Count == 0)
                return ActivityExecutionStatus.Executing;
            ExternalDataEventArgs e = (ExternalDataEventArgs)queue.Dequeue();
            OnInvoked(e);
            if (Invoked != null) Invoked(this, e);
            return ActivityExecutionStatus.Closed;
        }
    }
}
