// Stand-in for Telerik.Web.UI.RadListBoxSort (Telerik UI for ASP.NET AJAX): how a list box orders its items.

namespace Telerik.Web.UI
{
    public enum RadListBoxSort
    {
        None,
        Ascending,
        Descending,
    }
}
