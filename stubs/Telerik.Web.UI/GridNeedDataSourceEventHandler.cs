// Stand-in for Telerik.Web.UI.GridNeedDataSourceEventHandler (Telerik UI for ASP.NET AJAX): handler of a grid's request for data.
using System;

namespace Telerik.Web.UI
{
    public delegate void GridNeedDataSourceEventHandler(object sender, GridNeedDataSourceEventArgs e);
}
