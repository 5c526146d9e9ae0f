// Stands in for Microsoft.Practices.EnterpriseLibrary.Logging.Configuration.CustomTraceListenerData: the
// configuration data type of custom listeners.
using System;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    public class CustomTraceListenerData
    {
        public string Name { get; set; }
        public Type Type { get; set; }
    }
}
