// Stand-in for Telerik.Web.UI.GridCommandEventHandler (Telerik UI for ASP.NET AJAX): handler of a grid command.
using System;

namespace Telerik.Web.UI
{
    public delegate void GridCommandEventHandler(object sender, GridCommandEventArgs e);
}
