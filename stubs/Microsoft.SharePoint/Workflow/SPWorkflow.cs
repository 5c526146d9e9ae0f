// Stand-in for Microsoft.SharePoint.Workflow.SPWorkflow: a workflow instance run on an item.
using System;

namespace Microsoft.SharePoint.Workflow
{
    public class SPWorkflow
    {
        internal SPWorkflow(Guid instanceId, SPWorkflowAssociation association, SPListItem item)
        {
            InstanceId = instanceId;
            AssociationId = association.Id;
            ParentAssociation = association;
            ListId = item.ParentList.ID;
            ItemId = item.ID;
            Created = DateTime.Now;
            InternalState = SPWorkflowState.Running;
        }

        public Guid InstanceId { get; private set; }
        public Guid AssociationId { get; private set; }
        public Guid ListId { get; private set; }
        public int ItemId { get; private set; }
        public DateTime Created { get; private set; }
        public SPWorkflowState InternalState { get; internal set; }
        public bool IsCompleted { get { return (InternalState & SPWorkflowState.Completed) != 0; } }
        public SPWorkflowAssociation ParentAssociation { get; private set; }
    }
}
