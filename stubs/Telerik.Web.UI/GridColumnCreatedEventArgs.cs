// Stand-in for Telerik.Web.UI.GridColumnCreatedEventArgs (Telerik UI for ASP.NET AJAX): a column a grid has generated.
using System;

namespace Telerik.Web.UI
{
    public class GridColumnCreatedEventArgs : EventArgs
    {
        public GridColumnCreatedEventArgs(GridColumn column, GridTableView ownerTableView)
        {
            Column = column;
            OwnerTableView = ownerTableView;
        }

        public GridColumn Column { get; private set; }
        public GridTableView OwnerTableView { get; private set; }
    }
}
