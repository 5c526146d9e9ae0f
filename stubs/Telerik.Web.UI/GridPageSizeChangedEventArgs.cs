// Stand-in for Telerik.Web.UI.GridPageSizeChangedEventArgs (Telerik UI for ASP.NET AJAX): a page size change asked by a grid's pager.
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class GridPageSizeChangedEventArgs : GridCommandEventArgs
    {
        public GridPageSizeChangedEventArgs(GridItem item, object commandSource, int newPageSize)
            : base(item, commandSource, new CommandEventArgs(RadGrid.ChangePageSizeCommandName, newPageSize))
        {
            NewPageSize = newPageSize;
        }

        public int NewPageSize { get; set; }
    }
}
