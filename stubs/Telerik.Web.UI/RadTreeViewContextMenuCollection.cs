// Stand-in for Telerik.Web.UI.RadTreeViewContextMenuCollection (Telerik UI for ASP.NET AJAX): the context menus of a tree.
using System.Collections.ObjectModel;

namespace Telerik.Web.UI
{
    public class RadTreeViewContextMenuCollection : Collection<RadTreeViewContextMenu>
    {
    }
}
