// Stands in for Microsoft.Practices.EnterpriseLibrary.Common.Configuration.DictionaryConfigurationSource: settings
// held in memory.
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public class DictionaryConfigurationSource : IConfigurationSource
    {
        public LoggingSettings Logging { get; set; }
    }
}
