// Stand-in for Telerik.Web.UI.ExportType (Telerik UI for ASP.NET AJAX): the kinds of grid export.
namespace Telerik.Web.UI
{
    public enum ExportType
    {
        Excel,
        ExcelML,
        ExcelBiff,
        Word,
        Pdf,
        Csv,
    }
}
