// Stand-in for Telerik.Reporting.ReportSource (Telerik Reporting): where a report comes from, with the parameter values to run it with.

namespace Telerik.Reporting
{
    public abstract class ReportSource
    {
        private readonly ParameterCollection parameters = new ParameterCollection();

        public ParameterCollection Parameters { get { return parameters; } }

        internal abstract Report GetReport();
    }
}
