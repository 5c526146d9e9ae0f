// Stand-in for Telerik.Web.UI.GridDetailTableDataBindEventArgs (Telerik UI for ASP.NET AJAX): a detail table asking for its data.
using System;

namespace Telerik.Web.UI
{
    public class GridDetailTableDataBindEventArgs : EventArgs
    {
        public GridDetailTableDataBindEventArgs(GridTableView detailTableView)
        {
            DetailTableView = detailTableView;
        }

        public GridTableView DetailTableView { get; private set; }
        public bool Canceled { get; set; }
    }
}
