// Stand-in for System.Workflow.ComponentModel.DependencyObject: holds an activity's dependency property
// values, or reads and writes them through a binding.
using System.Collections.Generic;

namespace System.Workflow.ComponentModel
{
    public abstract class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();
        private readonly Dictionary<DependencyProperty, ActivityBind> bindings = new Dictionary<DependencyProperty, ActivityBind>();

        public void SetBinding(DependencyProperty dependencyProperty, ActivityBind bind)
        {
            bindings[dependencyProperty] = bind;
        }

        public ActivityBind GetBinding(DependencyProperty dependencyProperty)
        {
            ActivityBind bind;
            return bindings.TryGetValue(dependencyProperty, out bind) ? bind : null;
        }

        public bool IsBindingSet(DependencyProperty dependencyProperty)
        {
            return bindings.ContainsKey(dependencyProperty);
        }

        public object GetValue(DependencyProperty dependencyProperty)
        {
            ActivityBind bind = GetBinding(dependencyProperty);
            if (bind != null) return bind.GetRuntimeValue((Activity)this);
            object value;
            // A property with no value and no binding gives null here, whereas the library returns
            // the default value from the property's metadata.
            return values.TryGetValue(dependencyProperty, out value) ? value : null;
        }

        public void SetValue(DependencyProperty dependencyProperty, object value)
        {
            ActivityBind bind = GetBinding(dependencyProperty);
            if (bind != null) bind.SetRuntimeValue((Activity)this, value);
            else values[dependencyProperty] = value;
        }
    }
}
