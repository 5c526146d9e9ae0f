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
    }
}
