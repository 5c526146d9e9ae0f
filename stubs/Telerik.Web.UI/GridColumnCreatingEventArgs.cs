// Stand-in for Telerik.Web.UI.GridColumnCreatingEventArgs (Telerik UI for ASP.NET AJAX): a grid about to generate a column, which the handler may supply.
using System;

namespace Telerik.Web.UI
{
    public class GridColumnCreatingEventArgs : EventArgs
    {
        public GridColumnCreatingEventArgs(GridTableView ownerTableView, string columnType)
        {
            OwnerTableView = ownerTableView;
            ColumnType = columnType;
        }

        public GridTableView OwnerTableView { get; private set; }
        public string ColumnType { get; private set; }
        public GridColumn Column { get; set; }
    }
}
