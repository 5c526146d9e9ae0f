// Stand-in for Telerik.Web.UI.OnGridExportingEventHandler (Telerik UI for ASP.NET AJAX): handler of a grid's finished export output.
using System;

namespace Telerik.Web.UI
{
    public delegate void OnGridExportingEventHandler(object sender, GridExportingArgs e);
}
