// Stand-in for Telerik.Web.UI.GridSortOrder (Telerik UI for ASP.NET AJAX): the sort directions of a grid column.
namespace Telerik.Web.UI
{
    public enum GridSortOrder
    {
        None,
        Ascending,
        Descending,
    }
}
