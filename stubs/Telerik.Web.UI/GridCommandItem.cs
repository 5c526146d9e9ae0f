// Stand-in for Telerik.Web.UI.GridCommandItem (Telerik UI for ASP.NET AJAX): the command row of a RadGrid table.
namespace Telerik.Web.UI
{
    public class GridCommandItem : GridItem
    {
        public GridCommandItem(GridTableView ownerTableView)
            : base(ownerTableView, -1, GridItemType.CommandItem)
        {
        }
    }
}
