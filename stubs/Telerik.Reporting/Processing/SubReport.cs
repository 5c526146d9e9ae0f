// Stand-in for Telerik.Reporting.Processing.SubReport (Telerik Reporting): a sub-report being processed, holding the inner report.

namespace Telerik.Reporting.Processing
{
    public class SubReport : ReportItemBase
    {
        public SubReport(Telerik.Reporting.SubReport definition, Report report, Report innerReport)
            : base(definition, report)
        {
            InnerReport = innerReport;
        }

        public Report InnerReport { get; private set; }
    }
}
