// Stand-in for Telerik.Web.UI.RadTabStripEventHandler (Telerik UI for ASP.NET AJAX): handler of a tab click.
using System;

namespace Telerik.Web.UI
{
    public delegate void RadTabStripEventHandler(object sender, RadTabStripEventArgs e);
}
