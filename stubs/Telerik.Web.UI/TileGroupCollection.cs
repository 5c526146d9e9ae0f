// Stand-in for Telerik.Web.UI.TileGroupCollection (Telerik UI for ASP.NET AJAX): the groups of a tile list.
using System.Collections.ObjectModel;

namespace Telerik.Web.UI
{
    public class TileGroupCollection : Collection<TileGroup>
    {
        private readonly RadTileList owner;

        internal TileGroupCollection(RadTileList owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, TileGroup item)
        {
            item.Owner = owner;
            base.InsertItem(index, item);
            foreach (RadBaseTile tile in item.Tiles) owner.AttachTile(tile);
        }
    }
}
