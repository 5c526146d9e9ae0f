// Part of the Workflow stand-in (no public counterpart): the state of one workflow instance (its root
// activity, queues and services) and the running of its activities.
using System.Collections.Generic;
using System.Workflow.ComponentModel;

namespace System.Workflow.Runtime
{
    internal sealed class WorkflowExecutor
    {
        private readonly WorkflowQueuingService queues = new WorkflowQueuingService();
        private readonly IList<object> services;

        internal WorkflowExecutor(Activity root, Guid instanceId, IList<object> services)
        {
            Root = root;
            InstanceId = instanceId;
            this.services = services;
        }

        internal Activity Root { get; private set; }
        internal Guid InstanceId { get; private set; }
        internal WorkflowQueuingService Queues { get { return queues; } }

        internal object GetService(Type serviceType)
        {
            if (serviceType == typeof(WorkflowQueuingService)) return queues;
            foreach (object service in services)
                if (serviceType.IsInstanceOfType(service)) return service;
            return null;
        }

        /// <summary>Runs (or resumes) the workflow; Closed once every activity has run.</summary>
        internal ActivityExecutionStatus Run()
        {
            Guid previous = WorkflowEnvironment.CurrentInstanceId;
            WorkflowEnvironment.CurrentInstanceId = InstanceId;
            try
            {
                return Execute(Root);
            }
            finally
            {
                WorkflowEnvironment.CurrentInstanceId = previous;
            }
        }

        internal ActivityExecutionStatus Execute(Activity activity)
        {
            if (activity.ExecutionStatus == ActivityExecutionStatus.Closed || !activity.Enabled)
                return ActivityExecutionStatus.Closed;
            activity.ExecutionStatus = ActivityExecutionStatus.Executing;
            ActivityExecutionStatus status = activity.Execute(new ActivityExecutionContext(activity, this));
            activity.ExecutionStatus = status;
            return status;
        }
    }
}
