// Stand-in for Telerik.Reporting.IReportDocument (Telerik Reporting): a report that can be rendered.

namespace Telerik.Reporting
{
    public interface IReportDocument
    {
        string Name { get; }
    }
}
