// Stand-in for Telerik.Web.UI.GridBiffExportingEventArgs (Telerik UI for ASP.NET AJAX): the cell structure of a grid's binary Excel export, which the handler may restyle.
using System;
using Telerik.Web.UI.ExportInfrastructure;

namespace Telerik.Web.UI
{
    public class GridBiffExportingEventArgs : EventArgs
    {
        public GridBiffExportingEventArgs(ExportStructure exportStructure)
        {
            ExportStructure = exportStructure;
        }

        public ExportStructure ExportStructure { get; private set; }
    }
}
