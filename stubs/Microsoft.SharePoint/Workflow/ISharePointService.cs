// Stand-in for Microsoft.SharePoint.Workflow.ISharePointService: what SharePoint does for a running
// workflow's activities (writing its history).
using System;

namespace Microsoft.SharePoint.Workflow
{
    public interface ISharePointService
    {
        void LogToHistoryList(Guid workflowId, SPWorkflowHistoryEventType eventId, int userId, TimeSpan duration, string outcome, string description, string otherData);
    }
}
