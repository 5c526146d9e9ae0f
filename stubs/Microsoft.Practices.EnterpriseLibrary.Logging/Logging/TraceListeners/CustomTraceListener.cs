// Stands in for Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners.CustomTraceListener: base of a listener
// type named in the logging configuration; it gets the configured formatter.
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners
{
    public abstract class CustomTraceListener : TraceListener
    {
        public ILogFormatter Formatter { get; set; }
    }
}
