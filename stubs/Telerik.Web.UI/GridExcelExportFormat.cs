// Stand-in for Telerik.Web.UI.GridExcelExportFormat (Telerik UI for ASP.NET AJAX): the file formats of a grid's Excel export.
namespace Telerik.Web.UI
{
    public enum GridExcelExportFormat
    {
        Html,
        ExcelML,
        Biff,
        Xlsx,
    }
}
