// Stand-in for Telerik.Reporting.ReportItem (Telerik Reporting): a report item that is not a report itself.

namespace Telerik.Reporting
{
    public class ReportItem : ReportItemBase
    {
    }
}
