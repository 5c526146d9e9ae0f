// Stand-in for Telerik.Reporting.Processing.Report (Telerik Reporting): a report being processed: its definition, data source and parameter values.
using System;
using System.Collections.Generic;

namespace Telerik.Reporting.Processing
{
    public class Report : ReportItemBase
    {
        private readonly Dictionary<string, Parameter> parameters = new Dictionary<string, Parameter>();

        public Report(Telerik.Reporting.Report definition)
            : base(definition, null)
        {
            Report = this;
            DataSource = definition.DataSource;
            foreach (Telerik.Reporting.ReportParameter p in definition.ReportParameters)
            {
                parameters[p.Name] = new Parameter(p.Value, p.Text ?? Convert.ToString(p.Value));
            }
        }

        public object DataSource { get; set; }

        public IDictionary<string, Parameter> Parameters { get { return parameters; } }
    }
}
