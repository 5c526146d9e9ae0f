// Stand-in for Telerik.Web.UI.GridTableHeaderCell (Telerik UI for ASP.NET AJAX): a header cell of a grid table.
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class GridTableHeaderCell : TableHeaderCell
    {
        public GridColumn Column { get; internal set; }
    }
}
