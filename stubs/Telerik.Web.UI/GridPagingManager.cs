// Stand-in for Telerik.Web.UI.GridPagingManager (Telerik UI for ASP.NET AJAX): the paging figures of a grid table.

namespace Telerik.Web.UI
{
    public class GridPagingManager
    {
        public GridPagingManager(int dataSourceCount, int pageSize, int currentPageIndex, int pageCount)
        {
            DataSourceCount = dataSourceCount;
            PageSize = pageSize;
            CurrentPageIndex = currentPageIndex;
            PageCount = pageCount;
        }

        public int DataSourceCount { get; private set; }
        public int PageSize { get; private set; }
        public int CurrentPageIndex { get; private set; }
        public int PageCount { get; private set; }
        public int FirstIndexInPage { get { return CurrentPageIndex * PageSize; } }
    }
}
