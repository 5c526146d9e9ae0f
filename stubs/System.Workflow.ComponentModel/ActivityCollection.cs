// Stand-in for System.Workflow.ComponentModel.ActivityCollection: the children of a composite activity.
using System.Collections.ObjectModel;

namespace System.Workflow.ComponentModel
{
    public sealed class ActivityCollection : Collection<Activity>
    {
        private readonly CompositeActivity owner;

        internal ActivityCollection(CompositeActivity owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Only Insert and Add set Parent here. Replacing a child through the indexer, or removing
        /// one, leaves Parent as it was, unlike the library's collection.
        /// </summary>
        protected override void InsertItem(int index, Activity item)
        {
            item.Parent = owner;
            base.InsertItem(index, item);
        }
    }
}
