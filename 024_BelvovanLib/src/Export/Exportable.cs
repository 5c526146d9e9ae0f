namespace Belvovan.CommonCore.Export
{
    /// <summary>
    /// A control whose rows can be exported with a template.
    /// </summary>
    public interface Exportable
    {
        ExportTemplate ExportTemplate { get; set; }

        void ExportToExcelHtml();

        void ExportToExcelBiff();

        void ExportToPdf();

        void ExportToWord();
    }
}
