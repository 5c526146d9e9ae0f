// Stands in for Microsoft.Practices.EnterpriseLibrary.Common.Configuration.IConfigurationSource: where a
// container reads its logging settings.
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public interface IConfigurationSource
    {
        LoggingSettings Logging { get; set; }
    }
}
