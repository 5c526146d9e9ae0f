// Stand-in for System.Workflow.Runtime.WorkflowRuntime: creates workflow instances and holds the
// services their activities use.
using System.Collections.Generic;
using System.Workflow.ComponentModel;

namespace System.Workflow.Runtime
{
    public class WorkflowRuntime : IDisposable
    {
        private readonly List<object> services = new List<object>();

        public void AddService(object service)
        {
            services.Add(service);
        }

        public T GetService<T>()
        {
            foreach (object service in services)
                if (service is T) return (T)service;
            return default(T);
        }

        public WorkflowInstance CreateWorkflow(Type workflowType)
        {
            Activity root = (Activity)Activator.CreateInstance(workflowType);
            return new WorkflowInstance(new WorkflowExecutor(root, Guid.NewGuid(), services));
        }

        /// <summary>
        /// Disposing does nothing here, whereas the library's runtime stops itself and its
        /// services.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
