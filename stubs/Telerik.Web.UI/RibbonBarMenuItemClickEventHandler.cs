// Stand-in for Telerik.Web.UI.RibbonBarMenuItemClickEventHandler (Telerik UI for ASP.NET AJAX): handler of a ribbon menu item click.
using System;

namespace Telerik.Web.UI
{
    public delegate void RibbonBarMenuItemClickEventHandler(object sender, RibbonBarMenuItemClickEventArgs e);
}
