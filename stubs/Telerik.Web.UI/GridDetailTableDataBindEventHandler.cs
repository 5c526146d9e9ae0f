// Stand-in for Telerik.Web.UI.GridDetailTableDataBindEventHandler (Telerik UI for ASP.NET AJAX): handler of a detail table's request for data.
using System;

namespace Telerik.Web.UI
{
    public delegate void GridDetailTableDataBindEventHandler(object sender, GridDetailTableDataBindEventArgs e);
}
