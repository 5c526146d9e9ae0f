// Stand-in for Telerik.Web.UI.TileCollection (Telerik UI for ASP.NET AJAX): the tiles of a tile group; a tile added here joins the tile list's controls.
using System.Collections.ObjectModel;
using System.Linq;

namespace Telerik.Web.UI
{
    public class TileCollection : Collection<RadBaseTile>
    {
        private readonly TileGroup group;

        internal TileCollection(TileGroup group)
        {
            this.group = group;
        }

        protected override void InsertItem(int index, RadBaseTile item)
        {
            base.InsertItem(index, item);
            if (group.Owner != null) group.Owner.AttachTile(item);
        }

        protected override void RemoveItem(int index)
        {
            RadBaseTile tile = this[index];
            base.RemoveItem(index);
            if (tile.Parent != null) tile.Parent.Controls.Remove(tile);
        }

        protected override void ClearItems()
        {
            foreach (RadBaseTile tile in this.ToList())
            {
                if (tile.Parent != null) tile.Parent.Controls.Remove(tile);
            }
            base.ClearItems();
        }
    }
}
