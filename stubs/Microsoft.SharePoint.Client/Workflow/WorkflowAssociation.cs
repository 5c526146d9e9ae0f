// Stands in for Microsoft.SharePoint.Client.Workflow.WorkflowAssociation of the SharePoint client object
// model: a workflow associated with a list.
using System;

namespace Microsoft.SharePoint.Client.Workflow
{
    /// <summary>
    /// A workflow association whose settings go through Get and Set; Update queues the changes.
    /// </summary>
    public class WorkflowAssociation : ClientObject
    {
        public Guid Id { get { return Get<Guid>(); } }
        public string Name { get { return Get<string>(); } set { Set(value); } }
        public bool AllowManual { get { return Get<bool>(); } set { Set(value); } }
        public bool AutoStartChange { get { return Get<bool>(); } set { Set(value); } }
        public bool AutoStartCreate { get { return Get<bool>(); } set { Set(value); } }
        public bool Enabled { get { return Get<bool>(); } set { Set(value); } }
        public string AssociationData { get { return Get<string>(); } set { Set(value); } }
        public void Update() { QueueUpdate(); }
    }
}
