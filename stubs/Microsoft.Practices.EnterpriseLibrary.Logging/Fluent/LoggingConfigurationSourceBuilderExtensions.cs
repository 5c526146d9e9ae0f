// Stand-in for the Logging block's fluent configuration entry point (ConfigureLogging on
// ConfigurationSourceBuilder): adds a logging section to the builder and returns the fluent builder.
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public static class LoggingConfigurationSourceBuilderExtensions
    {
        public static LoggingConfigurationBuilder ConfigureLogging(this ConfigurationSourceBuilder configurationSourceBuilder)
        {
            LoggingSettings settings = new LoggingSettings();
            configurationSourceBuilder.AddSection(LoggingSettings.SectionName, settings);
            return new LoggingConfigurationBuilder(settings);
        }
    }
}
