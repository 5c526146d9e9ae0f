// Stand-in for Microsoft.SharePoint.WorkflowActions.LogToHistoryListActivity: writes an entry to the
// running workflow's history list.
using System;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint.WorkflowActions
{
    public class LogToHistoryListActivity : Activity
    {
        /// <summary>
        /// These are plain properties here, while SharePoint's activity backs them with dependency
        /// properties so they can be bound in a workflow.
        /// </summary>
        public TimeSpan Duration { get; set; }
        public SPWorkflowHistoryEventType EventId { get; set; }
        public string HistoryDescription { get; set; }
        public string HistoryOutcome { get; set; }
        public string OtherData { get; set; }
        public int UserId { get; set; }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            ISharePointService service = executionContext.GetService<ISharePointService>();
            if (service == null) throw new InvalidOperationException("The workflow is not run by SharePoint.");
            service.LogToHistoryList(WorkflowEnvironment.WorkflowInstanceId, EventId, UserId, Duration, HistoryOutcome, HistoryDescription, OtherData);
            return ActivityExecutionStatus.Closed;
        }
    }
}
