// Stand-in for Telerik.Reporting.ReportParameterType (Telerik Reporting): the value types of a report parameter.

namespace Telerik.Reporting
{
    public enum ReportParameterType
    {
        String,
        Integer,
        Float,
        DateTime,
        Boolean,
    }
}
