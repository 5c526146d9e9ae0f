// Stand-in for Telerik.Web.UI.GridEditFormItem (Telerik UI for ASP.NET AJAX): the edit form row of a RadGrid table.
namespace Telerik.Web.UI
{
    public class GridEditFormItem : GridEditableItem
    {
        public GridEditFormItem(GridTableView ownerTableView, int itemIndex)
            : base(ownerTableView, itemIndex, GridItemType.EditFormItem)
        {
        }

        /// <summary>The data row this form edits.</summary>
        public GridDataItem ParentItem { get; internal set; }
    }
}
