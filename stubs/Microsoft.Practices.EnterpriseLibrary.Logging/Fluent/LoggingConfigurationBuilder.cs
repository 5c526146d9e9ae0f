// Stand-in for the Logging block's fluent configuration interfaces: one builder carries the whole chain.
// LogToCategoryNamed starts a category; SendTo.Custom/FlatFile/SharedListenerNamed add a listener to
// the category (or special source) being configured; FormatWith and ToFile set up the listener last
// added; SpecialSources.AllEventsCategory/UnprocessedCategory/LoggingErrorsAndWarningsCategory select a
// special source.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public sealed class LoggingConfigurationBuilder
    {
        private readonly LoggingSettings settings;
        private List<string> target;
        private string category;
        private ListenerSpec listener;

        private sealed class ListenerSpec
        {
            internal Type Type;
            internal FormatterBuilder Formatter;
            internal string File;
        }

        internal LoggingConfigurationBuilder(LoggingSettings settings)
        {
            this.settings = settings;
        }

        public LoggingConfigurationBuilder WithOptions { get { return this; } }
        public LoggingConfigurationBuilder SendTo { get { return this; } }
        public LoggingConfigurationBuilder SpecialSources { get { return this; } }

        public LoggingConfigurationBuilder DoNotRevertImpersonation()
        {
            settings.RevertImpersonation = false;
            return this;
        }

        public LoggingConfigurationBuilder LogToCategoryNamed(string categoryName)
        {
            category = categoryName;
            if (!settings.Categories.ContainsKey(categoryName)) settings.Categories[categoryName] = new List<string>();
            target = settings.Categories[categoryName];
            return this;
        }

        /// <summary>
        /// Every step lives on this one builder, so calls are accepted in orders the library's
        /// typed interfaces would not offer; after a special source, for example, category is null
        /// and this sets DefaultCategory to null.
        /// </summary>
        public LoggingConfigurationBuilder SetAsDefaultCategory()
        {
            settings.DefaultCategory = category;
            return this;
        }

        public LoggingConfigurationBuilder AllEventsCategory { get { return Special(settings.AllEvents); } }
        public LoggingConfigurationBuilder UnprocessedCategory { get { return Special(settings.Unprocessed); } }
        public LoggingConfigurationBuilder LoggingErrorsAndWarningsCategory { get { return Special(settings.Errors); } }

        private LoggingConfigurationBuilder Special(List<string> source)
        {
            category = null;
            target = source;
            return this;
        }

        public LoggingConfigurationBuilder Custom<TCustomListenerType>(string listenerName) where TCustomListenerType : TraceListener
        {
            return AddListener(listenerName, typeof(TCustomListenerType));
        }

        public LoggingConfigurationBuilder FlatFile(string listenerName)
        {
            return AddListener(listenerName, typeof(FlatFileTraceListener));
        }

        private LoggingConfigurationBuilder AddListener(string listenerName, Type type)
        {
            ListenerSpec spec = new ListenerSpec { Type = type };
            listener = spec;
            settings.AddListener(listenerName, () => Create(spec));
            return SharedListenerNamed(listenerName);
        }

        public LoggingConfigurationBuilder SharedListenerNamed(string listenerName)
        {
            if (target == null) throw new InvalidOperationException("Choose a category or special source before sending to a listener.");
            if (!target.Contains(listenerName)) target.Add(listenerName);
            return this;
        }

        public LoggingConfigurationBuilder FormatWith(FormatterBuilder formatBuilder)
        {
            listener.Formatter = formatBuilder;
            return this;
        }

        public LoggingConfigurationBuilder ToFile(string filename)
        {
            listener.File = filename;
            return this;
        }

        private static TraceListener Create(ListenerSpec spec)
        {
            ILogFormatter formatter = spec.Formatter == null ? null : spec.Formatter.Build();
            if (spec.Type == typeof(FlatFileTraceListener))
                return new FlatFileTraceListener(spec.File ?? "trace.log", formatter);
            TraceListener created = (TraceListener)Activator.CreateInstance(spec.Type);
            CustomTraceListener custom = created as CustomTraceListener;
            if (custom != null) custom.Formatter = formatter;
            return created;
        }
    }
}
