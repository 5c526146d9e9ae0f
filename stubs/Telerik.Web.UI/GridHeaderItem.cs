// Stand-in for Telerik.Web.UI.GridHeaderItem (Telerik UI for ASP.NET AJAX): the header row of a RadGrid table.
namespace Telerik.Web.UI
{
    public class GridHeaderItem : GridItem
    {
        public GridHeaderItem(GridTableView ownerTableView)
            : base(ownerTableView, -1, GridItemType.Header)
        {
        }
    }
}
