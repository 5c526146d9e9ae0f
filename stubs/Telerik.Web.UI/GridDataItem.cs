// Stand-in for Telerik.Web.UI.GridDataItem (Telerik UI for ASP.NET AJAX): a data row of a RadGrid.
namespace Telerik.Web.UI
{
    public class GridDataItem : GridEditableItem
    {
        public GridDataItem(GridTableView ownerTableView, int itemIndex, GridItemType itemType)
            : base(ownerTableView, itemIndex, itemType)
        {
        }

        public GridDataItem(GridTableView ownerTableView, int itemIndex, int dataSetIndex, GridItemType itemType)
            : this(ownerTableView, itemIndex, itemType)
        {
        }
    

        /// <summary>The row below this one holding its nested tables, when the table has detail tables.</summary>
        public GridNestedViewItem ChildItem { get; internal set; }
    }
}
