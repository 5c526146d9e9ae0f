// Stand-in for Telerik.Reporting.Crosstab (Telerik Reporting): a cross table of a report layout.

namespace Telerik.Reporting
{
    public class Crosstab : Table
    {
    }
}
