// Stand-in for Telerik.Web.UI.TileShape (Telerik UI for ASP.NET AJAX): the shapes of a tile.

namespace Telerik.Web.UI
{
    public enum TileShape
    {
        Square,
        Wide,
    }
}
