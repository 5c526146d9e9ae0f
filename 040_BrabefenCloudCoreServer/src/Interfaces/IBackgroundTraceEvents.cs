/*
 * Contract for trace events that are committed with a format string and arguments, and passed to
 * subscribers through DispatchTraceEvent.
 */
namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public interface IBackgroundTraceEvents 
    {
        bool IsInitialized();

        event OnDispatchTraceEventHandler DispatchTraceEvent;

        void CommitTraceEvent(IDispatchTraceEventCache cache, int eventType, string eventCategory, int eventId, string format, params object[] args);
    }
}
