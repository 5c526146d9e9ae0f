// Stand-in for Telerik.Reporting.DataItem (Telerik Reporting): a report item bound to data of its own.

namespace Telerik.Reporting
{
    public abstract class DataItem : ReportItem
    {
        public object DataSource { get; set; }
    }
}
