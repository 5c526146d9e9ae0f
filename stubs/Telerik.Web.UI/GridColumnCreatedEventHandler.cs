// Stand-in for Telerik.Web.UI.GridColumnCreatedEventHandler (Telerik UI for ASP.NET AJAX): handler of a generated grid column.
using System;

namespace Telerik.Web.UI
{
    public delegate void GridColumnCreatedEventHandler(object sender, GridColumnCreatedEventArgs e);
}
