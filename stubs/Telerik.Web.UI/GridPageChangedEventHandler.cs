// Stand-in for Telerik.Web.UI.GridPageChangedEventHandler (Telerik UI for ASP.NET AJAX): handler of a grid page change.
using System;

namespace Telerik.Web.UI
{
    public delegate void GridPageChangedEventHandler(object sender, GridPageChangedEventArgs e);
}
