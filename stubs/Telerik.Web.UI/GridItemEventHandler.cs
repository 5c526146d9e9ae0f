// Stand-in for Telerik.Web.UI.GridItemEventHandler (Telerik UI for ASP.NET AJAX): handler of a grid row event.
using System;

namespace Telerik.Web.UI
{
    public delegate void GridItemEventHandler(object sender, GridItemEventArgs e);
}
