// Stand-in for System.Workflow.Runtime.WorkflowQueuingService: a workflow instance's queues by name.
using System.Collections.Generic;

namespace System.Workflow.Runtime
{
    public class WorkflowQueuingService
    {
        private readonly Dictionary<IComparable, WorkflowQueue> queues = new Dictionary<IComparable, WorkflowQueue>();

        internal WorkflowQueuingService()
        {
        }

        public bool Exists(IComparable queueName)
        {
            return queues.ContainsKey(queueName);
        }

        public WorkflowQueue GetWorkflowQueue(IComparable queueName)
        {
            WorkflowQueue queue;
            if (!queues.TryGetValue(queueName, out queue))
                throw new InvalidOperationException("Queue '" + queueName + "' does not exist.");
            return queue;
        }

        public WorkflowQueue CreateWorkflowQueue(IComparable queueName, bool transactional)
        {
            WorkflowQueue queue;
            // Here an existing name gives back that queue, and transactional is ignored. The
            // library instead throws InvalidOperationException when a queue of that name already
            // exists.
            if (!queues.TryGetValue(queueName, out queue))
            {
                queue = new WorkflowQueue(queueName);
                queues[queueName] = queue;
            }
            return queue;
        }

        internal void Deliver(IComparable queueName, object item)
        {
            CreateWorkflowQueue(queueName, false).Enqueue(item);
        }
    }
}
