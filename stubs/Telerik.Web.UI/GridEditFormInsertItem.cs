// Stand-in for Telerik.Web.UI.GridEditFormInsertItem (Telerik UI for ASP.NET AJAX): the insert form row of a RadGrid table.
namespace Telerik.Web.UI
{
    public class GridEditFormInsertItem : GridEditFormItem
    {
        public GridEditFormInsertItem(GridTableView ownerTableView, int itemIndex)
            : base(ownerTableView, itemIndex)
        {
        }
    }
}
