// Stand-in for Telerik.Web.UI.NumericType (Telerik UI for ASP.NET AJAX): the kinds of number a number input holds.

namespace Telerik.Web.UI
{
    public enum NumericType
    {
        Number,
        Currency,
        Percent,
    }
}
