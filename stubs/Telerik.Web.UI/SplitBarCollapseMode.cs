// Stand-in for Telerik.Web.UI.SplitBarCollapseMode (Telerik UI for ASP.NET AJAX): which pane a split bar collapses.

namespace Telerik.Web.UI
{
    public enum SplitBarCollapseMode
    {
        None,
        Forward,
        Backward,
        Both,
    }
}
