// Part of the Enterprise Library logging stand-in: the fluent logging configuration (ConfigureLogging() and what
// chains from it: categories, special sources, listeners sent to, formatters).
using System;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public class LoggingConfigurationBuilder
    {
        private readonly LoggingSettings settings;
        private List<string> source;
        private string category;
        private ListenerSettings listener;

        internal LoggingConfigurationBuilder(LoggingSettings settings)
        {
            this.settings = settings;
        }

        public LoggingConfigurationBuilder WithOptions { get { return this; } }
        public LoggingConfigurationBuilder SendTo { get { return this; } }
        public LoggingConfigurationBuilder SpecialSources { get { return this; } }
        public LoggingConfigurationBuilder AllEventsCategory { get { return Source(settings.AllEvents, null); } }
        public LoggingConfigurationBuilder UnprocessedCategory { get { return Source(settings.Unprocessed, null); } }
        public LoggingConfigurationBuilder LoggingErrorsAndWarningsCategory { get { return Source(settings.ErrorsAndWarnings, null); } }

        public LoggingConfigurationBuilder DoNotRevertImpersonation()
        {
            settings.RevertImpersonation = false;
            return this;
        }

        public LoggingConfigurationBuilder LogToCategoryNamed(string categoryName)
        {
            if (source != null && category == null)
                return this;
            List<string> listeners;
            if (!settings.Categories.TryGetValue(categoryName, out listeners))
                settings.Categories[categoryName] = listeners = new List<string>();
            return Source(listeners, categoryName);
        }

        public LoggingConfigurationBuilder SetAsDefaultCategory()
        {
            settings.DefaultCategory = category;
            return this;
        }

        public LoggingConfigurationBuilder Custom<TListener>(string listenerName) where TListener : CustomTraceListener
        {
            return Listener(new ListenerSettings { Name = listenerName, CustomType = typeof(TListener) });
        }

        public LoggingConfigurationBuilder FlatFile(string listenerName)
        {
            return Listener(new ListenerSettings { Name = listenerName, FileName = "trace.log" });
        }

        public LoggingConfigurationBuilder ToFile(string fileName)
        {
            listener.FileName = fileName;
            return this;
        }

        public LoggingConfigurationBuilder FormatWith(FormatterBuilder formatter)
        {
            listener.Template = formatter.Template;
            return this;
        }

        public LoggingConfigurationBuilder SharedListenerNamed(string listenerName)
        {
            if (!settings.Listeners.ContainsKey(listenerName))
                throw new InvalidOperationException("No listener named '" + listenerName + "' is configured.");
            if (!source.Contains(listenerName))
                source.Add(listenerName);
            return this;
        }

        private LoggingConfigurationBuilder Source(List<string> listeners, string categoryName)
        {
            source = listeners;
            category = categoryName;
            return this;
        }

        private LoggingConfigurationBuilder Listener(ListenerSettings added)
        {
            listener = added;
            settings.Listeners[added.Name] = added;
            if (!source.Contains(added.Name))
                source.Add(added.Name);
            return this;
        }
    }
}
