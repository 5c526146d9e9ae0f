// Stand-in for Telerik.Web.UI.GridPdfSettings (Telerik UI for ASP.NET AJAX): a grid's PDF export settings: page size, margins, header and footer.
using System.ComponentModel;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class GridPdfSettings
    {
        private readonly GridPdfPageHeaderFooter pageHeader = new GridPdfPageHeaderFooter();
        private readonly GridPdfPageHeaderFooter pageFooter = new GridPdfPageHeaderFooter();

        public Unit PageHeight { get; set; }
        public Unit PageWidth { get; set; }
        public Unit PageHeaderMargin { get; set; }
        public Unit PageFooterMargin { get; set; }
        public Unit PageTopMargin { get; set; }
        public Unit PageBottomMargin { get; set; }
        public Unit PageLeftMargin { get; set; }
        public Unit PageRightMargin { get; set; }
        public string PageTitle { get; set; }
        public string Author { get; set; }
        public string Title { get; set; }
        public GridPdfPageHeaderFooter PageHeader { get { return pageHeader; } }
        public GridPdfPageHeaderFooter PageFooter { get { return pageFooter; } }
    }
}
