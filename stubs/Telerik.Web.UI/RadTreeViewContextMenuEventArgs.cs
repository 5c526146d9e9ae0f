// Stand-in for Telerik.Web.UI.RadTreeViewContextMenuEventArgs (Telerik UI for ASP.NET AJAX): a context menu item clicked on a tree node.
using System;

namespace Telerik.Web.UI
{
    public class RadTreeViewContextMenuEventArgs : EventArgs
    {
        public RadTreeViewContextMenuEventArgs(RadTreeNode node, RadMenuItem menuItem)
        {
            Node = node;
            MenuItem = menuItem;
        }

        public RadTreeNode Node { get; private set; }
        public RadMenuItem MenuItem { get; private set; }
    }
}
