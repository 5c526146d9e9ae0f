// Stand-in for Telerik.Web.UI.GridItemEventInfo (Telerik UI for ASP.NET AJAX): what happened to a grid row, reported through the grid's ItemEvent.

namespace Telerik.Web.UI
{
    public abstract class GridItemEventInfo
    {
    }
}
