// Stand-in for Telerik.Web.UI.TileListSelectionMode (Telerik UI for ASP.NET AJAX): how many tiles of a tile list can be selected.

namespace Telerik.Web.UI
{
    public enum TileListSelectionMode
    {
        None,
        Single,
        Multiple,
    }
}
