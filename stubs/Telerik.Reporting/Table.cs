// Stand-in for Telerik.Reporting.Table (Telerik Reporting): a table of a report layout.

namespace Telerik.Reporting
{
    public class Table : DataItem
    {
    }
}
