// Stand-in for Telerik.Web.UI.OnGridPdfExportingEventHandler (Telerik UI for ASP.NET AJAX): handler of a grid's PDF export.
using System;

namespace Telerik.Web.UI
{
    public delegate void OnGridPdfExportingEventHandler(object sender, GridPdfExportingArgs e);
}
