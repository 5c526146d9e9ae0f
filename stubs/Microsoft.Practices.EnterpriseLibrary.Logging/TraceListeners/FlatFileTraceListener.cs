// Stand-in for Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners.FlatFileTraceListener:
// appends each formatted entry to a file.
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners
{
    public class FlatFileTraceListener : TraceListener
    {
        private readonly string fileName;

        public FlatFileTraceListener(string fileName, ILogFormatter formatter)
        {
            this.fileName = fileName;
            Formatter = formatter;
        }

        public ILogFormatter Formatter { get; private set; }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            LogEntry entry = data as LogEntry;
            // Each entry is written as one line with no header or footer, whereas the library's
            // flat-file listener wraps every entry in separator lines by default.
            WriteLine(entry != null && Formatter != null ? Formatter.Format(entry) : Convert.ToString(data));
        }

        public override void Write(string message)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            Directory.CreateDirectory(folder);
            File.AppendAllText(fileName, message);
        }

        public override void WriteLine(string message)
        {
            Write(message + Environment.NewLine);
        }
    }
}
