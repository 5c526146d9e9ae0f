// Stand-in for Telerik.Web.UI.GridNestedViewItem (Telerik UI for ASP.NET AJAX): the row holding a nested view of a RadGrid table.
namespace Telerik.Web.UI
{
    public class GridNestedViewItem : GridItem
    {
        private readonly System.Collections.Generic.List<GridTableView> nestedTableViews = new System.Collections.Generic.List<GridTableView>();

        public GridNestedViewItem(GridTableView ownerTableView)
            : base(ownerTableView, -1, GridItemType.NestedView)
        {
        }

        public GridTableView[] NestedTableViews { get { return nestedTableViews.ToArray(); } }

        public GridDataItem ParentItem { get; internal set; }

        internal void AddNestedTableView(GridTableView view)
        {
            nestedTableViews.Add(view);
        }
    }
}
