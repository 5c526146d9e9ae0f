// Stand-in for Telerik.Reporting.ReportParameterCollection (Telerik Reporting): the parameters of a report definition.
using System.Collections.ObjectModel;
using System.Linq;

namespace Telerik.Reporting
{
    public class ReportParameterCollection : Collection<ReportParameter>
    {
        public ReportParameter this[string name] { get { return this.FirstOrDefault(p => p.Name == name); } }
    }
}
