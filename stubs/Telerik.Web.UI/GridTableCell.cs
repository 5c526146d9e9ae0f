// Stand-in for Telerik.Web.UI.GridTableCell (Telerik UI for ASP.NET AJAX): a data cell of a grid row.
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class GridTableCell : TableCell
    {
        public GridColumn Column { get; internal set; }
    }
}
