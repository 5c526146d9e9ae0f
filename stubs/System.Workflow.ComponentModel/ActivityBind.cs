// Stand-in for System.Workflow.ComponentModel.ActivityBind: binds a property to a field or property
// (Path) of the activity named Name in the same workflow.
using System.Reflection;

namespace System.Workflow.ComponentModel
{
    public sealed class ActivityBind
    {
        public ActivityBind()
        {
        }

        public ActivityBind(string name, string path)
        {
            Name = name;
            Path = path;
        }

        public string Name { get; set; }
        public string Path { get; set; }

        private Activity Target(Activity activity)
        {
            Activity root = activity;
            while (root.Parent != null) root = root.Parent;
            if (root.Name == Name) return root;
            CompositeActivity composite = root as CompositeActivity;
            Activity target = composite == null ? null : composite.GetActivityByName(Name);
            if (target == null) throw new InvalidOperationException("Activity '" + Name + "' of a binding was not found.");
            return target;
        }

        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

        public object GetRuntimeValue(Activity activity)
        {
            Activity target = Target(activity);
            // Path is taken as a single member name of the target here. The library's ActivityBind
            // also follows dotted paths, such as a member of a member.
            FieldInfo field = target.GetType().GetField(Path, Members);
            if (field != null) return field.GetValue(target);
            PropertyInfo property = target.GetType().GetProperty(Path, Members);
            if (property != null) return property.GetValue(target, null);
            throw new InvalidOperationException("Member '" + Path + "' of activity '" + Name + "' was not found.");
        }

        public void SetRuntimeValue(Activity activity, object value)
        {
            Activity target = Target(activity);
            FieldInfo field = target.GetType().GetField(Path, Members);
            if (field != null) { field.SetValue(target, value); return; }
            PropertyInfo property = target.GetType().GetProperty(Path, Members);
            if (property != null) { property.SetValue(target, value, null); return; }
            throw new InvalidOperationException("Member '" + Path + "' of activity '" + Name + "' was not found.");
        }
    }
}
