// Stand-in for Telerik.Reporting.Report (Telerik Reporting): a report definition: its name, data source, parameters, style sheets and layout items.
using System;
using System.Collections.Generic;

namespace Telerik.Reporting
{
    public class Report : ReportItemBase, IReportDocument
    {
        private readonly ReportParameterCollection reportParameters = new ReportParameterCollection();
        private readonly List<Drawing.ExternalStyleSheet> externalStyleSheets = new List<Drawing.ExternalStyleSheet>();

        public object DataSource { get; set; }
        public string DocumentName { get; set; }
        public ReportParameterCollection ReportParameters { get { return reportParameters; } }
        public List<Drawing.ExternalStyleSheet> ExternalStyleSheets { get { return externalStyleSheets; } }

        public event EventHandler NeedDataSource;

        internal void RaiseNeedDataSource(object processingReport)
        {
            if (NeedDataSource != null) NeedDataSource(processingReport, EventArgs.Empty);
        }
    }
}
