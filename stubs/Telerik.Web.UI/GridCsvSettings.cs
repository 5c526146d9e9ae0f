// Stand-in for Telerik.Web.UI.GridCsvSettings (Telerik UI for ASP.NET AJAX): a grid's CSV export settings.
using System.ComponentModel;

namespace Telerik.Web.UI
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class GridCsvSettings
    {
        public GridCsvSettings()
        {
            ColumnDelimiter = ",";
            RowDelimiter = "\r\n";
            FileExtension = "csv";
        }

        public string ColumnDelimiter { get; set; }
        public string RowDelimiter { get; set; }
        public string FileExtension { get; set; }
    }
}
