// Stand-in for Telerik.Web.UI.GridColumnCreatingEventHandler (Telerik UI for ASP.NET AJAX): handler of a grid column about to be generated.
using System;

namespace Telerik.Web.UI
{
    public delegate void GridColumnCreatingEventHandler(object sender, GridColumnCreatingEventArgs e);
}
