// Stand-in for Microsoft.Practices.EnterpriseLibrary.Common.Configuration.EnterpriseLibraryContainer:
// the process-wide container the blocks take their objects from (Logger takes its LogWriter here).
// Until a container is set, Current is one built from an empty configuration.
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Practices.ServiceLocation;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public static class EnterpriseLibraryContainer
    {
        private static readonly object sync = new object();
        private static IServiceLocator current;

        public static IServiceLocator Current
        {
            get
            {
                lock (sync)
                {
                    // Left unset, Current is built from an empty in-memory source and no
                    // application configuration file is read, whereas the library builds its
                    // default container from the application's configuration.
                    if (current == null) current = CreateDefaultContainer(new DictionaryConfigurationSource());
                    return current;
                }
            }
            set
            {
                lock (sync) current = value;
            }
        }

        public static IServiceLocator CreateDefaultContainer(IConfigurationSource configurationSource)
        {
            return new Container(configurationSource);
        }

        private sealed class Container : IServiceLocator
        {
            private readonly IConfigurationSource source;
            private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

            internal Container(IConfigurationSource source)
            {
                this.source = source;
            }

            public TService GetInstance<TService>()
            {
                return (TService)GetInstance(typeof(TService));
            }

            public object GetInstance(Type serviceType)
            {
                lock (instances)
                {
                    object instance;
                    if (instances.TryGetValue(serviceType, out instance)) return instance;
                    DictionaryConfigurationSource dictionary = source as DictionaryConfigurationSource;
                    // Only a DictionaryConfigurationSource has its sections read, so any other
                    // source given to CreateDefaultContainer acts as empty and yields only the
                    // parameterless-constructor defaults, whereas the library builds from whatever
                    // IConfigurationSource it is given.
                    IEnumerable<object> sections = dictionary != null ? dictionary.Sections : new object[0];
                    foreach (object section in sections)
                    {
                        IContainerSection containerSection = section as IContainerSection;
                        instance = containerSection == null ? null : containerSection.Create(serviceType);
                        if (instance != null) break;
                    }
                    if (instance == null) instance = DefaultFor(serviceType);
                    if (instance == null) throw new InvalidOperationException("No configuration builds an instance of " + serviceType.FullName + ".");
                    instances[serviceType] = instance;
                    return instance;
                }
            }

            /// <summary>A block's object from its empty configuration (types with a constructor taking
            /// nothing).</summary>
            private static object DefaultFor(Type serviceType)
            {
                BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                return serviceType.GetConstructor(flags, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(serviceType, true) : null;
            }
        }
    }
}
