// Stand-in for Telerik.Web.UI.GridDataInsertItem (Telerik UI for ASP.NET AJAX): the inline insert row of a RadGrid table.
namespace Telerik.Web.UI
{
    public class GridDataInsertItem : GridDataItem
    {
        public GridDataInsertItem(GridTableView ownerTableView, int itemIndex)
            : base(ownerTableView, itemIndex, GridItemType.Item)
        {
        }
    }
}
