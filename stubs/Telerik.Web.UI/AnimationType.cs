// Stand-in for Telerik.Web.UI.AnimationType (Telerik UI for ASP.NET AJAX): the easing of a tree's expand and collapse.
namespace Telerik.Web.UI
{
    public enum AnimationType
    {
        None,
        Linear,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
    }
}
