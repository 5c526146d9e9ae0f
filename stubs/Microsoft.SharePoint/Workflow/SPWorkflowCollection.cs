// Stand-in for Microsoft.SharePoint.Workflow.SPWorkflowCollection: the workflows running on an item.
namespace Microsoft.SharePoint.Workflow
{
    public class SPWorkflowCollection : System.Collections.Generic.IEnumerable<SPWorkflow>
    {
        private readonly System.Collections.Generic.List<SPWorkflow> workflows = new System.Collections.Generic.List<SPWorkflow>();

        public int Count { get { return workflows.Count; } }
        public System.Collections.Generic.IEnumerator<SPWorkflow> GetEnumerator() { return workflows.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
