// Stand-in for Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners.CustomTraceListener: the base
// of trace listeners written by users of the block; it is given the formatter configured for it.
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners
{
    public abstract class CustomTraceListener : TraceListener
    {
        public ILogFormatter Formatter { get; set; }
    }
}
