// Stand-in for Telerik.ReportViewer.WebForms.ViewMode (the Telerik Reporting WebForms viewer): how the report viewer shows a report.

namespace Telerik.ReportViewer.WebForms
{
    public enum ViewMode
    {
        Interactive,
        PrintPreview,
    }
}
