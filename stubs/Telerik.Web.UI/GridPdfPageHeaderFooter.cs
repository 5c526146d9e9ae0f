// Stand-in for Telerik.Web.UI.GridPdfPageHeaderFooter (Telerik UI for ASP.NET AJAX): the three cells of a PDF page header or footer.
using System.ComponentModel;

namespace Telerik.Web.UI
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class GridPdfPageHeaderFooter
    {
        private readonly GridPdfPageHeaderFooterCell leftCell = new GridPdfPageHeaderFooterCell();
        private readonly GridPdfPageHeaderFooterCell middleCell = new GridPdfPageHeaderFooterCell();
        private readonly GridPdfPageHeaderFooterCell rightCell = new GridPdfPageHeaderFooterCell();

        public GridPdfPageHeaderFooterCell LeftCell { get { return leftCell; } }
        public GridPdfPageHeaderFooterCell MiddleCell { get { return middleCell; } }
        public GridPdfPageHeaderFooterCell RightCell { get { return rightCell; } }
    }
}
