// Stands in for Microsoft.Practices.EnterpriseLibrary.Logging.Logger: writes entries through the log writer of
// the current Enterprise Library container.
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public static class Logger
    {
        public static void Write(object message, string category, int priority, int eventId, TraceEventType severity, string title)
        {
            LogEntry entry = new LogEntry { Message = message, Priority = priority, EventId = eventId, Severity = severity, Title = title };
            if (category != null)
                entry.Categories.Add(category);
            EnterpriseLibraryContainer.Current.GetInstance<LogWriter>().Write(entry);
        }
    }
}
