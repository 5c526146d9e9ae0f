// Stands in for Microsoft.Practices.EnterpriseLibrary.Logging.LogWriter: sends an entry to the listeners of its
// categories (the default category for none, the unprocessed source for an unknown one) and of "all events";
// a listener that fails hands the entry to the errors-and-warnings source.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public class LogWriter
    {
        private readonly LoggingSettings settings;
        private readonly Dictionary<string, CustomTraceListener> customListeners = new Dictionary<string, CustomTraceListener>();

        public LogWriter(LoggingSettings settings)
        {
            this.settings = settings;
        }

        public void Write(LogEntry entry)
        {
            if (entry.Categories.Count == 0 && settings.DefaultCategory != null)
                entry.Categories.Add(settings.DefaultCategory);
            List<string> targets = new List<string>();
            foreach (string category in entry.Categories)
            {
                List<string> listeners;
                targets.AddRange(settings.Categories.TryGetValue(category, out listeners) ? listeners : settings.Unprocessed);
            }
            targets.AddRange(settings.AllEvents);
            foreach (string name in targets.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                try
                {
                    Send(settings.Listeners[name], entry);
                }
                catch (Exception e)
                {
                    foreach (string errorListener in settings.ErrorsAndWarnings.Where(l => !string.Equals(l, name, StringComparison.OrdinalIgnoreCase)))
                        Send(settings.Listeners[errorListener], new LogEntry { Message = "Failure while writing to listener '" + name + "': " + e.Message, Severity = TraceEventType.Error, Title = entry.Title });
                }
            }
        }

        private void Send(ListenerSettings listener, LogEntry entry)
        {
            TextFormatter formatter = new TextFormatter(listener.Template);
            if (listener.CustomType != null)
            {
                CustomTraceListener custom;
                if (!customListeners.TryGetValue(listener.Name, out custom))
                {
                    custom = (CustomTraceListener)Activator.CreateInstance(listener.CustomType);
                    custom.Name = listener.Name;
                    custom.Formatter = formatter;
                    customListeners[listener.Name] = custom;
                }
                custom.TraceData(new TraceEventCache(), entry.Title, entry.Severity, entry.EventId, entry);
            }
            else
            {
                string directory = Path.GetDirectoryName(Path.GetFullPath(listener.FileName));
                Directory.CreateDirectory(directory);
                File.AppendAllText(listener.FileName, formatter.Format(entry) + Environment.NewLine);
            }
        }
    }
}
