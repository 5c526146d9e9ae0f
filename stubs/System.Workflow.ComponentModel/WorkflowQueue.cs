// Stand-in for System.Workflow.Runtime.WorkflowQueue: items delivered to a workflow instance under a
// queue name (external events).
using System.Collections.Generic;

namespace System.Workflow.Runtime
{
    public class WorkflowQueue
    {
        private readonly Queue<object> items = new Queue<object>();

        internal WorkflowQueue(IComparable queueName)
        {
            QueueName = queueName;
        }

        public IComparable QueueName { get; private set; }
        public int Count { get { return items.Count; } }

        public object Dequeue()
        {
            return items.Dequeue();
        }

        public object Peek()
        {
            return items.Peek();
        }

        internal void Enqueue(object item)
        {
            items.Enqueue(item);
        }
    }
}
