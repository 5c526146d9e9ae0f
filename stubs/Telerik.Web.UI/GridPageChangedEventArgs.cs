// Stand-in for Telerik.Web.UI.GridPageChangedEventArgs (Telerik UI for ASP.NET AJAX): a page change asked by a grid's pager.
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class GridPageChangedEventArgs : GridCommandEventArgs
    {
        public GridPageChangedEventArgs(GridItem item, object commandSource, int newPageIndex)
            : base(item, commandSource, new CommandEventArgs(RadGrid.PageCommandName, newPageIndex))
        {
            NewPageIndex = newPageIndex;
        }

        public int NewPageIndex { get; set; }
    }
}
