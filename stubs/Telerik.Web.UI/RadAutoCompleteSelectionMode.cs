// Stand-in for Telerik.Web.UI.RadAutoCompleteSelectionMode (Telerik UI for ASP.NET AJAX): how many entries an autocomplete box takes.

namespace Telerik.Web.UI
{
    public enum RadAutoCompleteSelectionMode
    {
        Single,
        Multiple,
    }
}
