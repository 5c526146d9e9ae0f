// Stand-in for Microsoft.SharePoint.Workflow.SPWorkflowAssociation: a workflow attached to a list with
// its task and history lists and start options.
using System;

namespace Microsoft.SharePoint.Workflow
{
    public class SPWorkflowAssociation
    {
        private SPWorkflowAssociation(SPWorkflowTemplate template, string name, SPList taskList, SPList historyList)
        {
            Id = Guid.NewGuid();
            BaseTemplate = template;
            Name = name;
            TaskListTitle = taskList == null ? null : taskList.Title;
            HistoryListTitle = historyList == null ? null : historyList.Title;
            AllowManual = true;
            Enabled = true;
        }

        public static SPWorkflowAssociation CreateListAssociation(SPWorkflowTemplate baseTemplate, string name, SPList taskList, SPList historyList)
        {
            return new SPWorkflowAssociation(baseTemplate, name, taskList, historyList);
        }

        public Guid Id { get; private set; }
        public string Name { get; set; }
        public SPWorkflowTemplate BaseTemplate { get; private set; }
        public Guid BaseId { get { return BaseTemplate.Id; } }
        public string TaskListTitle { get; set; }
        public string HistoryListTitle { get; set; }
        public bool AllowManual { get; set; }
        public bool AutoStartCreate { get; set; }
        public bool AutoStartChange { get; set; }
        public bool Enabled { get; set; }
        public string AssociationData { get; set; }
        public SPList ParentList { get; internal set; }

        public string Description { get; set; }
        /// <summary>When the association was made and last changed.</summary>
        public DateTime Created { get { return created == DateTime.MinValue ? (created = DateTime.Now) : created; } }
        public DateTime Modified { get { return Created; } }
        private DateTime created;
        /// <summary>The pages that show an instance's status and start an instance.</summary>
        public string StatusUrl { get { return BaseTemplate.StatusUrl; } }
        public string InstantiationUrl { get { return BaseTemplate.InstantiationUrl; } }

        /// <summary>The task and history lists, found by title in the web of the list.</summary>
        public SPList TaskList { get { return ListByTitle(TaskListTitle); } }
        public SPList HistoryList { get { return ListByTitle(HistoryListTitle); } }
        public Guid TaskListId { get { SPList l = TaskList; return l == null ? Guid.Empty : l.ID; } }
        public Guid HistoryListId { get { SPList l = HistoryList; return l == null ? Guid.Empty : l.ID; } }

        private SPList ListByTitle(string title)
        {
            if (ParentList == null || string.IsNullOrEmpty(title))
                return null;
            return ParentList.ParentWeb.Lists.TryGetList(title);
        }

        /// <summary>The instances of this association that have not completed.</summary>
        public int RunningInstances
        {
            get
            {
                lock (SPWorkflow.Registry)
                    return System.Linq.Enumerable.Count(SPWorkflow.Registry, w => w.AssociationId == Id && !w.IsCompleted);
            }
        }

        public bool AllowAsyncManualStart { get; set; }
        /// <summary>The site association a list association was made from, or empty.</summary>
        public Guid ParentAssociationId { get; set; }

        /// <summary>An association of a site workflow (one that runs on the web, not on an item).</summary>
        public static SPWorkflowAssociation CreateWebAssociation(SPWorkflowTemplate baseTemplate, string name, SPList taskList, SPList historyList)
        {
            return new SPWorkflowAssociation(baseTemplate, name, taskList, historyList);
        }

        /// <summary>An association of a content type of the web; its task and history lists are named.</summary>
        public static SPWorkflowAssociation CreateWebContentTypeAssociation(SPWorkflowTemplate baseTemplate, string name, string taskList, string historyList)
        {
            SPWorkflowAssociation association = new SPWorkflowAssociation(baseTemplate, name, null, null);
            association.TaskListTitle = taskList;
            association.HistoryListTitle = historyList;
            return association;
        }
    }
}
