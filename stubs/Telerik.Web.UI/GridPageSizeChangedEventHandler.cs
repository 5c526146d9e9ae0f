// Stand-in for Telerik.Web.UI.GridPageSizeChangedEventHandler (Telerik UI for ASP.NET AJAX): handler of a grid page size change.
using System;

namespace Telerik.Web.UI
{
    public delegate void GridPageSizeChangedEventHandler(object sender, GridPageSizeChangedEventArgs e);
}
