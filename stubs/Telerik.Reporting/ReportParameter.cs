// Stand-in for Telerik.Reporting.ReportParameter (Telerik Reporting): a parameter of a report definition.

namespace Telerik.Reporting
{
    public class ReportParameter
    {
        public ReportParameter()
        {
        }

        public ReportParameter(string name, ReportParameterType type, object value)
        {
            Name = name;
            Type = type;
            Value = value;
        }

        public string Name { get; set; }
        public ReportParameterType Type { get; set; }
        public object Value { get; set; }
        public string Text { get; set; }
        public bool Visible { get; set; }
        public bool AllowNull { get; set; }
        public bool AllowBlank { get; set; } = true;
        public bool MultiValue { get; set; }
    }
}
