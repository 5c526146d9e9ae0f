// Stand-in for Microsoft.SharePoint.Administration.SPDiagnosticsCategory: a logging category with its
// trace and event thresholds.
namespace Microsoft.SharePoint.Administration
{
    public class SPDiagnosticsCategory
    {
        public SPDiagnosticsCategory(string name, TraceSeverity traceDefault, EventSeverity eventDefault)
        {
            Name = name;
            TraceSeverity = traceDefault;
            EventSeverity = eventDefault;
        }

        public string Name { get; private set; }
        public TraceSeverity TraceSeverity { get; set; }
        public EventSeverity EventSeverity { get; set; }
        public SPDiagnosticsArea Area { get; internal set; }
    }
}
