// Stand-in for Telerik.Web.UI.TileGroup (Telerik UI for ASP.NET AJAX): a group of tiles of a tile list.

namespace Telerik.Web.UI
{
    public class TileGroup
    {
        private readonly TileCollection tiles;

        public TileGroup()
        {
            tiles = new TileCollection(this);
        }

        public string Name { get; set; }
        public string Title { get; set; }
        public TileCollection Tiles { get { return tiles; } }
        internal RadTileList Owner { get; set; }
    }
}
