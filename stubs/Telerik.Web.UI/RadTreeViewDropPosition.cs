// Stand-in for Telerik.Web.UI.RadTreeViewDropPosition (Telerik UI for ASP.NET AJAX): where a dragged tree node was dropped.

namespace Telerik.Web.UI
{
    public enum RadTreeViewDropPosition
    {
        Over,
        Above,
        Below,
    }
}
