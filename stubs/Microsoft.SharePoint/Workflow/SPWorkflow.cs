// Stand-in for Microsoft.SharePoint.Workflow.SPWorkflow: a workflow instance run on an item.
using System;

namespace Microsoft.SharePoint.Workflow
{
    /// <summary>
    /// The constructor records each instance in the static Registry, and nothing here ever removes
    /// it. AuthorUser returns the item's web's current user each time it is read, whereas in
    /// SharePoint it is the user who started the workflow.
    /// </summary>
    public class SPWorkflow
    {
        internal SPWorkflow(Guid instanceId, SPWorkflowAssociation association, SPListItem item)
        {
            InstanceId = instanceId;
            AssociationId = association.Id;
            ListId = item.ParentList.ID;
            ItemId = item.ID;
            Created = DateTime.Now;
            InternalState = SPWorkflowState.Running;
            parentAssociation = association;
            parentItem = item;
            Registry.Add(this);
        }

        public Guid InstanceId { get; private set; }
        public Guid AssociationId { get; private set; }
        public Guid ListId { get; private set; }
        public int ItemId { get; private set; }
        public DateTime Created { get; private set; }
        public SPWorkflowState InternalState { get; internal set; }
        public bool IsCompleted { get { return (InternalState & SPWorkflowState.Completed) != 0; } }

        private readonly SPWorkflowAssociation parentAssociation;
        private readonly SPListItem parentItem;

        /// <summary>Every workflow started in the farm, for the item, manager and association lookups.</summary>
        internal static readonly System.Collections.Generic.List<SPWorkflow> Registry = new System.Collections.Generic.List<SPWorkflow>();

        public SPWorkflowAssociation ParentAssociation { get { return parentAssociation; } }
        public SPListItem ParentItem { get { return parentItem; } }
        public SPList ParentList { get { return parentItem.ParentList; } }
        /// <summary>Last change of the instance; the stand-in's workflows run at once, so it is their start.</summary>
        public DateTime Modified { get { return Created; } }
        public SPUser AuthorUser { get { return parentItem.Web.CurrentUser; } }
        public Guid TaskListId { get { return parentAssociation.TaskListId; } }
        public Guid HistoryListId { get { return parentAssociation.HistoryListId; } }
        public SPList TaskList { get { return parentAssociation.TaskList; } }
        public SPList HistoryList { get { return parentAssociation.HistoryList; } }
    }
}
