using System.Linq;
using System.Diagnostics;

namespace Brabefen.ThirdPartyPackage.TelerikWebUIEntries
{
    class EventlogManager : EventLog
    {

        private static EventlogManager _Current;
        /// <summary>
        /// Get Current EventLog Instance
        /// </summary>
        public static EventlogManager Current
        {
            get
            {
                // Lazy creation without locking; concurrent first calls may create more than one
                // instance.
                if (_Current == null)
                {
                    // The source name is also used as the log name, matching the CreateEventSource
                    // call below.
                    _Current = new EventlogManager(logSource);

                }
                return _Current;
            }
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="EventlogManager"/> class from being created.
        /// </summary>
        private EventlogManager() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventlogManager"/> class for the given log.
        /// </summary>
        /// <param name="logName">The name of the event log.</param>
        private EventlogManager(string logName) : base(logName) { }

        /// <summary>
        /// Log message into Windows Event Viewer
        /// </summary>
        /// <param name="message"></param>
        /// <param name="type"></param>
        /// <param name="eventId"></param>
        public static void LogInfo(string message, EventLogEntryType type, int eventId)
        {
            // Creating a source needs administrative rights and the new source only takes effect
            // after it exists, which is why it is checked on every call.
            if (!EventLog.SourceExists(logSource))
                EventLog.CreateEventSource(logSource, logSource);
            // The source is set on each write because WriteEntry needs a registered source name to
            // log under.
            Current.Source = logSource;

            Current.EnableRaisingEvents = true;
            Current.WriteEntry(message, type, eventId);
        }

        /// <summary>
        /// Log source for Windows Event Viewer
        /// </summary>
        private static string logSource = "SAEF.ThirdPartyPackage";
    }
}
