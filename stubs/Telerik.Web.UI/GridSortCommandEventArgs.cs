// Stand-in for Telerik.Web.UI.GridSortCommandEventArgs (Telerik UI for ASP.NET AJAX): the sort command of a grid header.
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class GridSortCommandEventArgs : GridCommandEventArgs
    {
        public GridSortCommandEventArgs(GridItem item, object commandSource, string sortExpression, GridSortOrder oldSortOrder, GridSortOrder newSortOrder)
            : base(item, commandSource, new CommandEventArgs(RadGrid.SortCommandName, sortExpression))
        {
            SortExpression = sortExpression;
            OldSortOrder = oldSortOrder;
            NewSortOrder = newSortOrder;
        }

        public string SortExpression { get; private set; }
        public GridSortOrder OldSortOrder { get; private set; }
        public GridSortOrder NewSortOrder { get; private set; }
    }
}
