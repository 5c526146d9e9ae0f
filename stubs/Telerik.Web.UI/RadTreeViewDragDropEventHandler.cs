// Stand-in for Telerik.Web.UI.RadTreeViewDragDropEventHandler (Telerik UI for ASP.NET AJAX): handler of a tree node drop.
using System;

namespace Telerik.Web.UI
{
    public delegate void RadTreeViewDragDropEventHandler(object sender, RadTreeNodeDragDropEventArgs e);
}
