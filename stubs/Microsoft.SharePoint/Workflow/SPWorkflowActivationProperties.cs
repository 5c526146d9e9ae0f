// Stand-in for Microsoft.SharePoint.Workflow.SPWorkflowActivationProperties: what a workflow learns when
// it starts: its site, web, list, item, task and history lists, originator and data.
using System;

namespace Microsoft.SharePoint.Workflow
{
    /// <summary>
    /// Resolves the task and history lists by the association's titles when constructed; a null
    /// title or an unknown list leaves them null and their ids empty. Originator is null when there
    /// is no originator user.
    /// </summary>
    [Serializable]
    public class SPWorkflowActivationProperties
    {
        internal SPWorkflowActivationProperties(SPListItem item, SPWorkflowAssociation association, Guid workflowId, SPUser originator, string initiationData)
        {
            Item = item;
            List = item.ParentList;
            Web = List.ParentWeb;
            Site = Web.Site;
            WorkflowId = workflowId;
            TaskList = association.TaskListTitle == null ? null : Web.Lists.TryGetList(association.TaskListTitle);
            HistoryList = association.HistoryListTitle == null ? null : Web.Lists.TryGetList(association.HistoryListTitle);
            OriginatorUser = originator;
            AssociationData = association.AssociationData;
            InitiationData = initiationData;
            TemplateName = association.BaseTemplate.Name;
        }

        public SPSite Site { get; private set; }
        public SPWeb Web { get; private set; }
        public SPList List { get; private set; }
        public SPListItem Item { get; private set; }
        public Guid SiteId { get { return Site.ID; } }
        public Guid WebId { get { return Web.ID; } }
        public string SiteUrl { get { return Site.Url; } }
        public string WebUrl { get { return Web.Url; } }
        public Guid ListId { get { return List.ID; } }
        public int ItemId { get { return Item.ID; } }
        public Guid WorkflowId { get; private set; }
        public SPList TaskList { get; private set; }
        public SPList HistoryList { get; private set; }
        public Guid TaskListId { get { return TaskList == null ? Guid.Empty : TaskList.ID; } }
        public Guid HistoryListId { get { return HistoryList == null ? Guid.Empty : HistoryList.ID; } }
        public SPUser OriginatorUser { get; private set; }
        public string Originator { get { return OriginatorUser == null ? null : OriginatorUser.LoginName; } }
        public string AssociationData { get; private set; }
        public string InitiationData { get; private set; }
        public string TemplateName { get; private set; }
    }
}
