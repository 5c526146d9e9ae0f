// Stand-in for System.Workflow.ComponentModel.Activity: a step of a workflow; Execute does its work and
// returns Closed, or Executing while it waits (for an external event).
namespace System.Workflow.ComponentModel
{
    public class Activity : DependencyObject
    {
        public Activity()
        {
            Enabled = true;
            Description = "";
        }

        public Activity(string name) : this()
        {
            Name = name;
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
        public CompositeActivity Parent { get; internal set; }
        public ActivityExecutionStatus ExecutionStatus { get; internal set; }

        protected internal virtual ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            return ActivityExecutionStatus.Closed;
        }
    }
}
