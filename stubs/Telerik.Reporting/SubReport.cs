// Stand-in for Telerik.Reporting.SubReport (Telerik Reporting): a sub-report of a report layout: a report shown inside another.

namespace Telerik.Reporting
{
    public class SubReport : ReportItem
    {
        public ReportSource ReportSource { get; set; }
    }
}
