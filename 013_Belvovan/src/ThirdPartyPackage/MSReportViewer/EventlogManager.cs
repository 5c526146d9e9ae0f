/*
 * Writes entries to the Windows event log under one fixed source, registering that source on first
 * use and reusing one lazily created EventLog instance.
 */
using System.Diagnostics;

namespace Belvovan.ThirdPartyPackage.MSReportViewer
{
    public class EventlogManager:EventLog
    {
        //Singleton for the event log
        private static EventlogManager _Current;
        private static string logSource = @"SAEF.ThirdPartyPackage";
        public static EventlogManager Current
        {
            get
            {
                if (_Current == null)
                {
                    _Current = new EventlogManager(logSource);
                }
                return _Current;
            }
        }
        private EventlogManager() : base() { }
        private EventlogManager(string logName) : base(logName) { }

        public static void LogInfo(string message, EventLogEntryType type, int eventId)
        {
            // A missing source is created with a log of the same name; the shared instance then
            // gets that source before each write.
            if (!EventLog.SourceExists(logSource))
                EventLog.CreateEventSource(logSource, logSource);
            Current.Source = logSource;
            Current.EnableRaisingEvents = true;
            Current.WriteEntry(message, type, eventId);
        }
    }
}
