/*
 * Plain field bag describing a trace event to dispatch: source provider, type, category, id,
 * format with arguments, and an event cache.
 */
using System;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public class OnDispatchTraceEventArgs
    {
        public ITraceEventProvider FromProvider;

        public int EventType;

        public string EventCategory;

        public int EventId;

        public string Format;

        public Object[] Args;

        public IDispatchTraceEventCache EventCache;
    }
}
