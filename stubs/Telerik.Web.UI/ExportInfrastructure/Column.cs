// Stand-in for Telerik.Web.UI.ExportInfrastructure.Column (Telerik UI for ASP.NET AJAX): one column of an exported table.
using System;

namespace Telerik.Web.UI.ExportInfrastructure
{
    public class Column
    {
        private readonly ExportStyle style = new ExportStyle();

        public int Index { get; internal set; }
        public double Width { get; set; }
        public ExportStyle Style { get { return style; } }
    }
}
