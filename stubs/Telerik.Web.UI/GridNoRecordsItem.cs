// Stand-in for Telerik.Web.UI.GridNoRecordsItem (Telerik UI for ASP.NET AJAX): the row a RadGrid table shows when it has no data.
namespace Telerik.Web.UI
{
    public class GridNoRecordsItem : GridItem
    {
        public GridNoRecordsItem(GridTableView ownerTableView)
            : base(ownerTableView, -1, GridItemType.NoRecordsItem)
        {
        }
    }
}
