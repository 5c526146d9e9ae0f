// Stand-in for Telerik.Web.UI.GridGroupHeaderItem (Telerik UI for ASP.NET AJAX): a group header row of a RadGrid table.
namespace Telerik.Web.UI
{
    public class GridGroupHeaderItem : GridItem
    {
        public GridGroupHeaderItem(GridTableView ownerTableView)
            : base(ownerTableView, -1, GridItemType.GroupHeader)
        {
        }

        /// <summary>The cell showing the group's header text.</summary>
        public System.Web.UI.WebControls.TableCell DataCell { get { return Cells.Count > 0 ? Cells[Cells.Count - 1] : null; } }
    }
}
