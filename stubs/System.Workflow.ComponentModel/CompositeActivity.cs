// Stand-in for System.Workflow.ComponentModel.CompositeActivity: an activity made of child activities.
namespace System.Workflow.ComponentModel
{
    /// <summary>
    /// An activity with child activities; GetActivityByName searches them depth-first, each child
    /// before its own descendants.
    /// </summary>
    public class CompositeActivity : Activity
    {
        private readonly ActivityCollection activities;

        public CompositeActivity()
        {
            activities = new ActivityCollection(this);
        }

        public ActivityCollection Activities { get { return activities; } }
        protected internal bool CanModifyActivities { get; set; }

        /// <summary>The activity of that name among this activity's descendants, or null.</summary>
        public Activity GetActivityByName(string activityQualifiedName)
        {
            foreach (Activity child in activities)
            {
                if (child.Name == activityQualifiedName) return child;
                CompositeActivity composite = child as CompositeActivity;
                Activity found = composite == null ? null : composite.GetActivityByName(activityQualifiedName);
                if (found != null) return found;
            }
            return null;
        }
    }
}
