// Stand-in for Telerik.Reporting.Parameter (Telerik Reporting): a parameter value handed to a report source.

namespace Telerik.Reporting
{
    public class Parameter
    {
        public Parameter()
        {
        }

        public Parameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public object Value { get; set; }
    }
}
