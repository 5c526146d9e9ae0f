// Part of the SharePoint stand-in (no counterpart in the object model): the ISharePointService given to
// a running workflow; it writes history entries as items of the workflow's history list (the columns
// WorkflowInstance, Event, User, Duration, Outcome, Description and Data, where the list has them).
using System;
using System.Globalization;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint.Internal
{
    internal sealed class WorkflowHistory : ISharePointService
    {
        private readonly SPWorkflowActivationProperties properties;

        internal WorkflowHistory(SPWorkflowActivationProperties properties)
        {
            this.properties = properties;
        }

        public void LogToHistoryList(Guid workflowId, SPWorkflowHistoryEventType eventId, int userId, TimeSpan duration, string outcome, string description, string otherData)
        {
            SPList list = properties.HistoryList;
            if (list == null) return;
            SPListItem entry = list.AddItem();
            Set(entry, "WorkflowInstance", workflowId.ToString("B").ToUpperInvariant());
            Set(entry, "Event", (int)eventId);
            Set(entry, "User", userId.ToString(CultureInfo.InvariantCulture));
            Set(entry, "Duration", duration.TotalMinutes);
            Set(entry, "Outcome", outcome);
            Set(entry, "Description", description);
            Set(entry, "Data", otherData);
            entry.Update();
        }

        private static void Set(SPListItem entry, string field, object value)
        {
            if (entry.Fields.ContainsField(field)) entry[field] = value;
        }
    }
}
