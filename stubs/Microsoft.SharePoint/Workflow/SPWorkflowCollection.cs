// Stand-in for Microsoft.SharePoint.Workflow.SPWorkflowCollection: the workflows running on an item.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Workflow
{
    public class SPWorkflowCollection : SPBaseCollection, IEnumerable<SPWorkflow>
    {
        private readonly List<SPWorkflow> workflows;

        public SPWorkflowCollection()
        {
            workflows = new List<SPWorkflow>();
        }

        internal SPWorkflowCollection(IEnumerable<SPWorkflow> workflows)
        {
            this.workflows = new List<SPWorkflow>(workflows);
        }

        public int Count { get { return workflows.Count; } }

        public SPWorkflow this[int index] { get { return workflows[index]; } }

        public IEnumerator<SPWorkflow> GetEnumerator()
        {
            return workflows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
