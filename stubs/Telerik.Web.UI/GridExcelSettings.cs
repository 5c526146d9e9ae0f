// Stand-in for Telerik.Web.UI.GridExcelSettings (Telerik UI for ASP.NET AJAX): a grid's Excel export settings.
using System.ComponentModel;

namespace Telerik.Web.UI
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class GridExcelSettings
    {
        public GridExcelSettings()
        {
            FileExtension = "xls";
            Format = GridExcelExportFormat.Html;
        }

        public string FileExtension { get; set; }
        public GridExcelExportFormat Format { get; set; }
        public string WorksheetName { get; set; }
    }
}
