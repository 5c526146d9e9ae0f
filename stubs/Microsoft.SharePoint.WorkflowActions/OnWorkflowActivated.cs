// Stand-in for Microsoft.SharePoint.WorkflowActions.OnWorkflowActivated: receives SharePoint's
// activation event and sets WorkflowProperties from it before the Invoked handlers run.
using System;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint.WorkflowActions
{
    public class OnWorkflowActivated : HandleExternalEventActivity
    {
        public static DependencyProperty WorkflowPropertiesProperty = DependencyProperty.Register("WorkflowProperties", typeof(SPWorkflowActivationProperties), typeof(OnWorkflowActivated));

        public OnWorkflowActivated()
        {
            EventName = "OnWorkflowActivated";
            InterfaceType = typeof(ISharePointService);
        }

        public SPWorkflowActivationProperties WorkflowProperties
        {
            get { return (SPWorkflowActivationProperties)GetValue(WorkflowPropertiesProperty); }
            set { SetValue(WorkflowPropertiesProperty, value); }
        }

        protected override void OnInvoked(EventArgs e)
        {
            WorkflowProperties = ((SPActivationEventArgs)e).properties;
        }
    }
}
