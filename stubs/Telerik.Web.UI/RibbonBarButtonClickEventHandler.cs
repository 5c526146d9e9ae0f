// Stand-in for Telerik.Web.UI.RibbonBarButtonClickEventHandler (Telerik UI for ASP.NET AJAX): handler of a ribbon button click.
using System;

namespace Telerik.Web.UI
{
    public delegate void RibbonBarButtonClickEventHandler(object sender, RibbonBarButtonClickEventArgs e);
}
