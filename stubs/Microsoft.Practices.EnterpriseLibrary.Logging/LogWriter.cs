// Stand-in for Microsoft.Practices.EnterpriseLibrary.Logging.LogWriter: sends an entry to the listeners
// of its categories (the default category when it has none), of the "unprocessed" special source for
// categories not configured, and of the "all events" special source; each listener once. A listener
// that fails is reported to the "logging errors and warnings" source. With no configuration, entries
// go nowhere.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public class LogWriter
    {
        private readonly LoggingSettings settings;

        internal LogWriter() : this(new LoggingSettings())
        {
        }

        internal LogWriter(LoggingSettings settings)
        {
            this.settings = settings;
        }

        public void Write(LogEntry log)
        {
            List<string> categories = log.Categories.Count > 0 ? log.Categories.ToList() : new List<string> { settings.DefaultCategory };
            List<string> listenerNames = new List<string>();
            foreach (string category in categories)
            {
                List<string> names;
                if (category != null && settings.Categories.TryGetValue(category, out names)) listenerNames.AddRange(names);
                else listenerNames.AddRange(settings.Unprocessed);
            }
            listenerNames.AddRange(settings.AllEvents);
            string source = categories.FirstOrDefault() ?? "";
            foreach (string name in listenerNames.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                TraceListener listener = settings.Listener(name);
                if (listener == null) continue;
                try
                {
                    listener.TraceData(new TraceEventCache(), source, log.Severity, log.EventId, log);
                    listener.Flush();
                }
                catch (Exception e)
                {
                    ReportError(listener.Name, e);
                }
            }
        }

        private void ReportError(string listenerName, Exception error)
        {
            LogEntry entry = new LogEntry();
            entry.Message = "Tracing to listener '" + listenerName + "' failed: " + error.Message;
            entry.Severity = TraceEventType.Error;
            foreach (string name in settings.Errors)
            {
                TraceListener listener = settings.Listener(name);
                if (listener == null || string.Equals(name, listenerName, StringComparison.OrdinalIgnoreCase)) continue;
                try
                {
                    listener.TraceData(new TraceEventCache(), "Logging Errors & Warnings", TraceEventType.Error, 0, entry);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
