// Stand-in for Telerik.Reporting.TextBox (Telerik Reporting): a text box of a report layout.

namespace Telerik.Reporting
{
    public class TextBox : ReportItem
    {
        public string Value { get; set; }
    }
}
