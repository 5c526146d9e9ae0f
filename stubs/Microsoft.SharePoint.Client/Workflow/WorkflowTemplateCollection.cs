// Stands in for Microsoft.SharePoint.Client.Workflow.WorkflowTemplateCollection of the SharePoint client
// object model: the workflow templates of a web.
using System;
using System.Linq;

namespace Microsoft.SharePoint.Client.Workflow
{
    public class WorkflowTemplateCollection : ClientObjectCollection<WorkflowTemplate>
    {
        public WorkflowTemplate GetByName(string name)
        {
            return Member(templates => templates.FirstOrDefault(t => string.Equals((string)ServerValues.Read(t, "Name"), name, StringComparison.OrdinalIgnoreCase)));
        }
    }
}
