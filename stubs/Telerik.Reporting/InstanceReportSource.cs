// Stand-in for Telerik.Reporting.InstanceReportSource (Telerik Reporting): a report source holding a report object.

namespace Telerik.Reporting
{
    public class InstanceReportSource : ReportSource
    {
        public IReportDocument ReportDocument { get; set; }

        internal override Report GetReport()
        {
            return ReportDocument as Report;
        }
    }
}
