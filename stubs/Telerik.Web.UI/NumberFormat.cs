// Stand-in for Telerik.Web.UI.NumberFormat (Telerik UI for ASP.NET AJAX): how a number input shows its value.

namespace Telerik.Web.UI
{
    public class NumberFormat
    {
        public int DecimalDigits { get; set; } = 2;
        public string GroupSeparator { get; set; } = ",";
        public bool AllowRounding { get; set; } = true;
        public bool KeepNotRoundedValue { get; set; }
    }
}
