// Stand-in for Telerik.Web.UI.GridExportSettings (Telerik UI for ASP.NET AJAX): a grid's export settings: file name, what is exported and the per-format settings.
using System.ComponentModel;
using System.Web.UI;

namespace Telerik.Web.UI
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class GridExportSettings
    {
        private readonly GridExcelSettings excel = new GridExcelSettings();
        private readonly GridPdfSettings pdf = new GridPdfSettings();
        private readonly GridWordSettings word = new GridWordSettings();
        private readonly GridCsvSettings csv = new GridCsvSettings();

        public GridExportSettings()
        {
            FileName = "RadGridExport";
        }

        public string FileName { get; set; }
        public bool ExportOnlyData { get; set; }
        public bool IgnorePaging { get; set; }
        public bool OpenInNewWindow { get; set; }
        public bool HideStructureColumns { get; set; }
        public bool UseItemStyles { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridExcelSettings Excel { get { return excel; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridPdfSettings Pdf { get { return pdf; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridWordSettings Word { get { return word; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridCsvSettings Csv { get { return csv; } }
    }
}
