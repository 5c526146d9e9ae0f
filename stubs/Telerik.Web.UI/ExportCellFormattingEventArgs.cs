// Stand-in for Telerik.Web.UI.ExportCellFormattingEventArgs (Telerik UI for ASP.NET AJAX): one cell of a grid's export, which the handler may restyle.
using System;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class ExportCellFormattingEventArgs : EventArgs
    {
        public ExportCellFormattingEventArgs(TableCell cell, GridColumn formattedColumn)
        {
            Cell = cell;
            FormattedColumn = formattedColumn;
        }

        public TableCell Cell { get; private set; }
        public GridColumn FormattedColumn { get; private set; }
    }
}
