// Stand-in for Telerik.Web.UI.ExportInfrastructure.Cell (Telerik UI for ASP.NET AJAX): one cell of an exported table, addressed by 1-based column and row.
using System;

namespace Telerik.Web.UI.ExportInfrastructure
{
    public class Cell
    {
        private readonly ExportStyle style = new ExportStyle();

        internal Cell(int colIndex, int rowIndex)
        {
            ColIndex = colIndex;
            RowIndex = rowIndex;
            Colspan = 1;
            Rowspan = 1;
        }

        public int ColIndex { get; internal set; }
        public int RowIndex { get; internal set; }
        public object Value { get; set; }
        public string Format { get; set; }
        public int Colspan { get; set; }
        public int Rowspan { get; set; }
        public ExportStyle Style { get { return style; } }
    }
}
