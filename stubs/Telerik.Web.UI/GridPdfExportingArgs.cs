// Stand-in for Telerik.Web.UI.GridPdfExportingArgs (Telerik UI for ASP.NET AJAX): the HTML a grid's PDF export starts from, which the handler may change.
using System;

namespace Telerik.Web.UI
{
    public class GridPdfExportingArgs : EventArgs
    {
        public GridPdfExportingArgs(string rawHtml)
        {
            RawHTML = rawHtml;
        }

        public string RawHTML { get; set; }
    }
}
