/*
 * Writes entries to the Windows event log through one lazily created shared instance. LogInfo
 * registers the event source on first use if the machine lacks it, then sets the source and writes
 * the entry.
 */
using System.Diagnostics;

namespace Brabefen.SharePoint.Telerik.ReportViewer45.Code
{
    class EventlogManager : EventLog
    {
        static EventlogManager _Current;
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

        private static string logSource = "SAEF.ThirdPartyPackage";

        private EventlogManager() { }
        private EventlogManager(string logName) : base(logName) { }

        public static void LogInfo(string message, EventLogEntryType type, int eventId)
        {

            if (!EventLog.SourceExists(logSource))
            {
                // The same string is passed as both source name and log name, so entries go to a
                // custom log of that name instead of the Application log.
                EventLog.CreateEventSource(logSource, logSource);
            }
            EventlogManager.Current.Source = logSource;
            EventlogManager.Current.EnableRaisingEvents = true;
            EventlogManager.Current.WriteEntry(message, type, eventId);
        }
    }
}
