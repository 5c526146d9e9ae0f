// Stand-in for Telerik.Web.UI.TileListEventHandler (Telerik UI for ASP.NET AJAX): handler of a tile click.
using System;

namespace Telerik.Web.UI
{
    public delegate void TileListEventHandler(object sender, TileListEventArgs e);
}
