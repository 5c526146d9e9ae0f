// Stand-in for Telerik.Web.UI.GridInsertItemPageIndexAction (Telerik UI for ASP.NET AJAX): which page a grid shows a new row on.
namespace Telerik.Web.UI
{
    public enum GridInsertItemPageIndexAction
    {
        ShowItemOnCurrentPage,
        ShowItemOnFirstPage,
        ShowItemOnLastPage,
    }
}
