// Stands in for Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ConfigurationSourceBuilder: builds
// logging settings in code and writes them into a configuration source.
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public class ConfigurationSourceBuilder
    {
        private readonly LoggingSettings settings = new LoggingSettings();

        public LoggingConfigurationBuilder ConfigureLogging()
        {
            return new LoggingConfigurationBuilder(settings);
        }

        public void UpdateConfigurationWithReplace(IConfigurationSource source)
        {
            source.Logging = settings;
        }
    }
}
