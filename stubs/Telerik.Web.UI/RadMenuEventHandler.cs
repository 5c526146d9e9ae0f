// Stand-in for Telerik.Web.UI.RadMenuEventHandler (Telerik UI for ASP.NET AJAX): handler of a menu item click.
using System;

namespace Telerik.Web.UI
{
    public delegate void RadMenuEventHandler(object sender, RadMenuEventArgs e);
}
