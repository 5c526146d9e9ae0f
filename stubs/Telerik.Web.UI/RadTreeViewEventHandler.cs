// Stand-in for Telerik.Web.UI.RadTreeViewEventHandler (Telerik UI for ASP.NET AJAX): handler of a tree node event.
using System;

namespace Telerik.Web.UI
{
    public delegate void RadTreeViewEventHandler(object sender, RadTreeNodeEventArgs e);
}
