// Stand-in for Microsoft.SharePoint.WorkflowActions.WorkflowContext: the site, web, list and item a
// workflow runs on, taken from its activation properties.
using System;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint.WorkflowActions
{
    public class WorkflowContext
    {
        public void Initialize(SPWorkflowActivationProperties properties)
        {
            Site = properties.Site;
            Web = properties.Web;
            ListId = properties.ListId.ToString("B").ToUpperInvariant();
            ItemId = properties.ItemId;
            WorkflowInstanceId = properties.WorkflowId;
        }

        public SPSite Site { get; private set; }
        public SPWeb Web { get; private set; }
        public string ListId { get; private set; }
        public int ItemId { get; private set; }
        public Guid WorkflowInstanceId { get; private set; }
    }
}
