// Stand-in for Telerik.Web.UI.GridPagerItem (Telerik UI for ASP.NET AJAX): the pager row of a RadGrid table.
namespace Telerik.Web.UI
{
    public class GridPagerItem : GridItem
    {
        public GridPagerItem(GridTableView ownerTableView)
            : base(ownerTableView, -1, GridItemType.Pager)
        {
        }
    }
}
