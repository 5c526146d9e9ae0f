// Stand-in for Telerik.Web.UI.GridHTMLExportingEventArgs (Telerik UI for ASP.NET AJAX): the style sheet of a grid's HTML-based export, which the handler may add to.
using System;
using System.Text;

namespace Telerik.Web.UI
{
    public class GridHTMLExportingEventArgs : EventArgs
    {
        private readonly StringBuilder styles = new StringBuilder();

        public GridHTMLExportingEventArgs(ExportType exportType)
        {
            ExportType = exportType;
        }

        public ExportType ExportType { get; private set; }
        public StringBuilder Styles { get { return styles; } }
        public string XmlOptions { get; set; }
    }
}
