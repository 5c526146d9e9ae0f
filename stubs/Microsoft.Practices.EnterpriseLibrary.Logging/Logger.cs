// Stand-in for Microsoft.Practices.EnterpriseLibrary.Logging.Logger: writes log entries through the
// LogWriter of the current Enterprise Library container.
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public static class Logger
    {
        public static LogWriter Writer
        {
            get { return EnterpriseLibraryContainer.Current.GetInstance<LogWriter>(); }
        }

        public static void Write(LogEntry log)
        {
            Writer.Write(log);
        }

        public static void Write(object message, string category, int priority, int eventId, TraceEventType severity, string title)
        {
            LogEntry entry = new LogEntry();
            entry.Message = message;
            entry.Categories.Add(category);
            entry.Priority = priority;
            entry.EventId = eventId;
            entry.Severity = severity;
            entry.Title = title ?? "";
            Write(entry);
        }
    }
}
