// Stands in for Microsoft.Practices.EnterpriseLibrary.Common.Configuration.EnterpriseLibraryContainer: the
// process-wide container that Logger writes through.
using System;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.ServiceLocation;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public static class EnterpriseLibraryContainer
    {
        private static IServiceLocator current;

        /// <summary>Without a container set, logging has no categories and no listeners.</summary>
        public static IServiceLocator Current
        {
            get { return current ?? (current = CreateDefaultContainer(new DictionaryConfigurationSource())); }
            set { current = value; }
        }

        public static IServiceLocator CreateDefaultContainer(IConfigurationSource configurationSource)
        {
            return new LoggingContainer(new LogWriter(configurationSource.Logging ?? new LoggingSettings()));
        }

        private class LoggingContainer : IServiceLocator
        {
            private readonly LogWriter writer;

            public LoggingContainer(LogWriter writer)
            {
                this.writer = writer;
            }

            public TService GetInstance<TService>()
            {
                return (TService)GetService(typeof(TService));
            }

            public object GetService(Type serviceType)
            {
                if (serviceType.IsInstanceOfType(writer))
                    return writer;
                throw new InvalidOperationException("No instance of " + serviceType.FullName + " is registered.");
            }
        }
    }
}
