// Stand-in for Telerik.Web.UI.GridPdfPageHeaderFooterCell (Telerik UI for ASP.NET AJAX): one cell of a PDF page header or footer.
using System.ComponentModel;

namespace Telerik.Web.UI
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class GridPdfPageHeaderFooterCell
    {
        public enum CellTextAlign
        {
            NotSet,
            Left,
            Center,
            Right,
        }

        public string Text { get; set; }
        public CellTextAlign TextAlign { get; set; }
    }
}
