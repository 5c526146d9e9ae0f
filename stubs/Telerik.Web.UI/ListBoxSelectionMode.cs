// Stand-in for Telerik.Web.UI.ListBoxSelectionMode (Telerik UI for ASP.NET AJAX): how many items of a list box can be selected.

namespace Telerik.Web.UI
{
    public enum ListBoxSelectionMode
    {
        Single,
        Multiple,
    }
}
