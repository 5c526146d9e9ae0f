// Stand-in for Microsoft.SharePoint.Workflow.SPActivationEventArgs: the activation event SharePoint
// raises into a workflow it starts.
using System;
using System.Workflow.Activities;

namespace Microsoft.SharePoint.Workflow
{
    [Serializable]
    public class SPActivationEventArgs : ExternalDataEventArgs
    {
        public SPWorkflowActivationProperties properties;

        public SPActivationEventArgs(Guid instanceId, SPWorkflowActivationProperties properties) : base(instanceId)
        {
            this.properties = properties;
        }
    }
}
