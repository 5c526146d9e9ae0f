// Stand-in for Microsoft.Practices.EnterpriseLibrary.Logging.LogEntry: one log message with its
// categories, severity and the context it was written in.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public class LogEntry
    {
        public LogEntry()
        {
            Categories = new List<string>();
            ExtendedProperties = new Dictionary<string, object>();
            TimeStamp = DateTime.UtcNow;
            MachineName = Environment.MachineName;
            AppDomainName = AppDomain.CurrentDomain.FriendlyName;
            Process process = Process.GetCurrentProcess();
            ProcessId = process.Id.ToString();
            ProcessName = process.ProcessName;
            // Win32ThreadId holds the managed thread id here, whereas the library records the
            // operating-system thread id.
            Win32ThreadId = Thread.CurrentThread.ManagedThreadId.ToString();
            ManagedThreadName = Thread.CurrentThread.Name;
            Title = "";
            Priority = -1;
            EventId = 1;
            Severity = TraceEventType.Information;
        }

        public object Message { get; set; }
        public ICollection<string> Categories { get; set; }
        public int Priority { get; set; }
        public int EventId { get; set; }
        public TraceEventType Severity { get; set; }
        public string Title { get; set; }
        public DateTime TimeStamp { get; set; }
        public string MachineName { get; set; }
        public string AppDomainName { get; set; }
        public string ProcessId { get; set; }
        public string ProcessName { get; set; }
        public string Win32ThreadId { get; set; }
        public string ManagedThreadName { get; set; }
        public IDictionary<string, object> ExtendedProperties { get; set; }
    }
}
