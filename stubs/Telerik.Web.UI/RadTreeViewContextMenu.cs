// Stand-in for Telerik.Web.UI.RadTreeViewContextMenu (Telerik UI for ASP.NET AJAX): a context menu shown on tree nodes.

namespace Telerik.Web.UI
{
    public class RadTreeViewContextMenu : RadContextMenu
    {
    }
}
