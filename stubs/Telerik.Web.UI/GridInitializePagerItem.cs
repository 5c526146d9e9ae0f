// Stand-in for Telerik.Web.UI.GridInitializePagerItem (Telerik UI for ASP.NET AJAX): the pager row being set up, with the paging figures of its table.

namespace Telerik.Web.UI
{
    public class GridInitializePagerItem : GridItemEventInfo
    {
        public GridInitializePagerItem(GridPagingManager pagingManager)
        {
            PagingManager = pagingManager;
        }

        public GridPagingManager PagingManager { get; private set; }
    }
}
