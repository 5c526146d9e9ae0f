// Stand-in for Microsoft.Practices.EnterpriseLibrary.Logging.Configuration.LoggingSettings: the logging
// configuration section: categories with their listener names, the special sources, and the listeners.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    public class LoggingSettings : IContainerSection
    {
        public const string SectionName = "loggingConfiguration";

        private readonly Dictionary<string, List<string>> categories = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Func<TraceListener>> listenerFactories = new Dictionary<string, Func<TraceListener>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, TraceListener> listeners = new Dictionary<string, TraceListener>(StringComparer.OrdinalIgnoreCase);

        public LoggingSettings()
        {
            AllEvents = new List<string>();
            Unprocessed = new List<string>();
            Errors = new List<string>();
            RevertImpersonation = true;
        }

        public string DefaultCategory { get; set; }
        public bool RevertImpersonation { get; set; }
        internal Dictionary<string, List<string>> Categories { get { return categories; } }
        internal List<string> AllEvents { get; private set; }
        internal List<string> Unprocessed { get; private set; }
        internal List<string> Errors { get; private set; }

        internal void AddListener(string name, Func<TraceListener> factory)
        {
            listenerFactories[name] = factory;
        }

        /// <summary>The listener of that name, built on first use.</summary>
        internal TraceListener Listener(string name)
        {
            lock (listeners)
            {
                TraceListener listener;
                if (listeners.TryGetValue(name, out listener)) return listener;
                Func<TraceListener> factory;
                if (!listenerFactories.TryGetValue(name, out factory)) return null;
                listener = factory();
                listener.Name = name;
                listeners[name] = listener;
                return listener;
            }
        }

        object IContainerSection.Create(Type serviceType)
        {
            return serviceType == typeof(LogWriter) ? new LogWriter(this) : null;
        }
    }
}
