// Stand-in for Telerik.Web.UI.RadTreeViewContextMenuEventHandler (Telerik UI for ASP.NET AJAX): handler of a tree context menu click.
using System;

namespace Telerik.Web.UI
{
    public delegate void RadTreeViewContextMenuEventHandler(object sender, RadTreeViewContextMenuEventArgs e);
}
