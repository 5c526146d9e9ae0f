// Stand-in for Telerik.Web.UI.TileListEventArgs (Telerik UI for ASP.NET AJAX): the tile that was clicked.
using System;

namespace Telerik.Web.UI
{
    public class TileListEventArgs : EventArgs
    {
        public TileListEventArgs(RadBaseTile tile)
        {
            Tile = tile;
        }

        public RadBaseTile Tile { get; private set; }
    }
}
