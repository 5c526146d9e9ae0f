// Stand-in for Telerik.Web.UI.GridExportingArgs (Telerik UI for ASP.NET AJAX): a grid's finished export output, which the handler may change.
using System;

namespace Telerik.Web.UI
{
    public class GridExportingArgs : EventArgs
    {
        public GridExportingArgs(ExportType exportType, string exportOutput)
        {
            ExportType = exportType;
            ExportOutput = exportOutput;
        }

        public ExportType ExportType { get; private set; }
        public string ExportOutput { get; set; }
    }
}
