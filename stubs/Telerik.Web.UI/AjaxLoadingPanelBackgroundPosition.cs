// Stand-in for Telerik.Web.UI.AjaxLoadingPanelBackgroundPosition (Telerik UI for ASP.NET AJAX): where a loading panel puts its image.

namespace Telerik.Web.UI
{
    public enum AjaxLoadingPanelBackgroundPosition
    {
        None,
        Top,
        Center,
        Bottom,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
    }
}
