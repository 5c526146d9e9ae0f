// Stand-in for Telerik.Web.UI.GridSortCommandEventHandler (Telerik UI for ASP.NET AJAX): handler of a grid sort command.
using System;

namespace Telerik.Web.UI
{
    public delegate void GridSortCommandEventHandler(object sender, GridSortCommandEventArgs e);
}
