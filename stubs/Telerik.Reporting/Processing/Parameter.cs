// Stand-in for Telerik.Reporting.Processing.Parameter (Telerik Reporting): the value of a parameter of a report being processed.

namespace Telerik.Reporting.Processing
{
    public class Parameter
    {
        internal Parameter(object value, string label)
        {
            Value = value;
            Label = label;
        }

        public object Value { get; private set; }
        public string Label { get; private set; }
    }
}
