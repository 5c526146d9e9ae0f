// Stand-in for Telerik.Web.UI.GridFilteringItem (Telerik UI for ASP.NET AJAX): the filter row of a RadGrid table.
namespace Telerik.Web.UI
{
    public class GridFilteringItem : GridItem
    {
        public GridFilteringItem(GridTableView ownerTableView)
            : base(ownerTableView, -1, GridItemType.FilteringItem)
        {
        }
    }
}
