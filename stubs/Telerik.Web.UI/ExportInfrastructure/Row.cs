// Stand-in for Telerik.Web.UI.ExportInfrastructure.Row (Telerik UI for ASP.NET AJAX): one row of an exported table.
using System;

namespace Telerik.Web.UI.ExportInfrastructure
{
    public class Row
    {
        private readonly ExportStyle style = new ExportStyle();

        public int Index { get; internal set; }
        public double Height { get; set; }
        public ExportStyle Style { get { return style; } }
    }
}
