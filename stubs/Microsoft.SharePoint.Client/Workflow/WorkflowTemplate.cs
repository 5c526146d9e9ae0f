// Stands in for Microsoft.SharePoint.Client.Workflow.WorkflowTemplate of the SharePoint client object model:
// a workflow template available on a web.
using System;

namespace Microsoft.SharePoint.Client.Workflow
{
    public class WorkflowTemplate : ClientObject
    {
        public Guid Id { get { return Get<Guid>(); } }
        public string Name { get { return Get<string>(); } }
    }
}
