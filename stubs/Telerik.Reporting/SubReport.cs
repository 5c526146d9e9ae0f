// Stand-in for Telerik.Reporting.SubReport (Telerik Reporting): a sub-report of a report layout: a report shown inside another.

namespace Telerik.Reporting
{
    public class SubReport : ReportItem
    {
        public ReportSource ReportSource { get; set; }

        /// <summary>Raised while the report is rendered, before the sub-report's rows are read.</summary>
        public event System.EventHandler NeedDataSource;

        internal void RaiseNeedDataSource(Processing.SubReport processing)
        {
            if (NeedDataSource != null) NeedDataSource(processing, System.EventArgs.Empty);
        }
    }
}
