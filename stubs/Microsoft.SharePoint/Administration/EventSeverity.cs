// Stand-in for Microsoft.SharePoint.Administration.EventSeverity: the level of an event-log entry.
namespace Microsoft.SharePoint.Administration
{
    public enum EventSeverity
    {
        None = 0,
        ErrorCritical = 1,
        Error = 10,
        Warning = 50,
        Information = 80,
        Verbose = 100
    }
}
