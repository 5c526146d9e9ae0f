// Stand-in for Microsoft.SharePoint.WorkflowActions.ApplyActivation: builds the workflow context from the
// activation properties.
using System.Workflow.ComponentModel;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint.WorkflowActions
{
    public class ApplyActivation : Activity
    {
        public static DependencyProperty __WorkflowPropertiesProperty = DependencyProperty.Register("__WorkflowProperties", typeof(SPWorkflowActivationProperties), typeof(ApplyActivation));
        public static DependencyProperty __ContextProperty = DependencyProperty.Register("__Context", typeof(WorkflowContext), typeof(ApplyActivation));

        public SPWorkflowActivationProperties __WorkflowProperties
        {
            get { return (SPWorkflowActivationProperties)GetValue(__WorkflowPropertiesProperty); }
            set { SetValue(__WorkflowPropertiesProperty, value); }
        }

        public WorkflowContext __Context
        {
            get { return (WorkflowContext)GetValue(__ContextProperty); }
            set { SetValue(__ContextProperty, value); }
        }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            WorkflowContext context = new WorkflowContext();
            context.Initialize(__WorkflowProperties);
            __Context = context;
            return ActivityExecutionStatus.Closed;
        }
    }
}
