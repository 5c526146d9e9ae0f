using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.Claims;
using Microsoft.SharePoint.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Principal;
using System.Web;

using Belvovan.CommonCore;
using Belvovan.SPAccessAdmin;
using threading = System.Threading;

using System.Linq;
using System.Security;

namespace Belvovan.CPCommon
{
    /// <summary>
    /// Routes traces either to System.Diagnostics Trace (useRollTrace) or to the Enterprise Library
    /// logger, and additionally to the Windows event log when EvenLogSwitch allows the level.
    /// </summary>
    public static class LoggingUtil
    {
        // This is the name of the parent folder created under the 12 hive in production.
        private const string CONTROLPOINT = "xcAdmin";
        private const string POWERSHELL = "xcPowerShell";
        private const string XCCLIENT = "xcClient";
        private const string XCUTILITIES = "xcUtilities";

        // This is the name of the log file created under the parent folder, CONTROLPOINT.
        private const string CONTROLPOINT_LOG_NAME = "xcAdmin.log";
        private const string POWERSHELL_LOG_NAME = "xcPowerShell.log";
        private const string XCCLIENT_LOG_NAME = "xcClient.log";
        private const string XCUTILITIES_LOG_NAME = "xcUtilities.log";

        //This name can be changed to point to your config file.
        private const string CONTROLPOINT_LOG_CONFIG_NAME = "xcAdmin.log.config";
        private const string POWERSHELL_LOG_CONIFG_NAME = "xcPowerShell.log.config";
        private const string XCCLIENT_LOG_CONFIG_NAME = "xcClient.log.config";
        private const string XCUTILITIES_LOG_CONFIG_NAME = "xcUtilities.log.config";
        public const string WRITETOULS = "WRITETOULS";

        private enum FILE_TYPE
        {
            CONFIG,
            LOG
        }

        private static string _logFilePath;
        private static string _configFilePath;

        public static TraceSwitch EvenLogSwitch = new TraceSwitch("EventLog", "Limiting output to event log");
        public static TraceSwitch GeneralTraceSwitch = new TraceSwitch("GeneralTrace", "Output general information.");
        public static TraceSwitch PowerShellSwitch = new TraceSwitch("PowerShell", "PowerShell switch");
        public static TraceSwitch ThreadIDSwitch = new TraceSwitch("ThreadIDSwitch", "ThreadID switch");
        public const string CONTROLPOINT_CONFIGURATION_LIST = "ControlPoint Settings";

        /// <summary>
        /// A plain Dictionary shared by all threads; access is locked on the dictionary itself.
        /// </summary>
        public static Dictionary<string, Stopwatch> LoggingStopWatch = new Dictionary<string, Stopwatch>();

        static bool useRollTrace = false;

        /// <summary>
        /// Runs once per AppDomain. Later changes to useRollTrace or WRITETOULS have no effect
        /// until the process restarts.
        /// </summary>
        static LoggingUtil()
        {
            // Passes false for DoNotLog, so when there is no web context this call can trace back
            // into WriteTrace before the static fields of this class are fully set.
            useRollTrace = xcCache.GetAppSettings("useRollTrace", false).Trim().ToLower() == "true";
            if (!useRollTrace)
            {
                if (CommonCore.xcCache.GetAppSettings(WRITETOULS, false).ToUpper() == "TRUE")
                {
                    //Write to ULS Log if WRITETOULS is TRUE
                    mivaTec.ELLogger.switchToULSLog();
                }
            }

        }

        public static void WriteMethodBeginTrace(string method, string context, TraceSwitch switcht)
        {
            try
            {
                // The suffix is a fixed constant, so the key depends only on the method name.
                // Nested or concurrent calls of the same method share one stopwatch: the inner
                // begin is ignored and the first end removes it.
                string key = GenerateStopwatchKey(method, "1234");
                lock (LoggingStopWatch)
                {
                    if (TryAddStopwatch(key))
                    {
                        LoggingStopWatch[key].Start();
                    }
                }

                string message = string.Format("Method Started: {0} | Context: {1}", method, context);
                WriteTrace(TraceLevel.Info, message, switcht);
            }
            catch { }
        }

        public static void WriteMethodEndTrace(string method, string context, TraceSwitch switcht)
        {
            try
            {
                string key = GenerateStopwatchKey(method, "1234");
                Stopwatch sw = null;
                TimeSpan ts = TimeSpan.Zero;

                lock (LoggingStopWatch)
                {
                    if (TryGetStopwatch(key, out sw))
                    {
                        // Elapsed is read before Stop; stopping first would give the same value. If no
                        // begin was recorded, the logged time is 00:00:00.
                        ts = sw.Elapsed;
                        sw.Stop();
                        LoggingStopWatch.Remove(key);
                    }
                }

                string message = string.Format("Method Finished: {0} | Context: {1} | Elapsed time: {2}", method, context, ts.ToString());
                WriteTrace(TraceLevel.Info, message, switcht);
            }
            catch { }
        }

        public static void WriteTrace(TraceLevel tr, string sMsg)
        {
            WriteTrace(tr, sMsg, GeneralTraceSwitch, 0);
        }

        /// <summary>
        /// Error id 0 means the event log entry is written without an event id.
        /// </summary>
        public static void WriteTrace(TraceLevel tr, string sMsg, TraceSwitch switcht)
        {
            WriteTrace(tr, sMsg, switcht, 0);
        }

        public static void WriteTrace(TraceLevel tr, string sMsg, TraceSwitch switcht, int errorId)
        {
            // The effective level comes from the "TRACE.<switch name>" setting when present, and
            // otherwise from the switch's own configured level.
            TraceLevel traceValue = GetTraceLevelFromSetting(switcht);
            TraceLevel printThreadId = GetTraceLevelFromSetting(ThreadIDSwitch);
            if (traceValue >= tr)
            {
                // TraceLevel names Error, Warning and Verbose match TraceEventType names, but Info
                // needs mapping to Information. Off never reaches here, because tr would have to
                // be at most traceValue, and a level of Off passes only when tr is also Off.
                TraceEventType ttype = tr == TraceLevel.Info ? TraceEventType.Information : (TraceEventType)Enum.Parse(typeof(TraceEventType), tr.ToString(), true);

                // ThreadIDSwitch prefixes the thread id when its level is Warning or higher.
                if (printThreadId >= TraceLevel.Warning)
                {
                    sMsg = "Thread ID = " + System.Threading.Thread.CurrentThread.ManagedThreadId + ". " + sMsg;
                }
                if (useRollTrace)
                    Trace.WriteLine(string.Format("{0},{1},{2},{3}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), switcht.DisplayName,
                        tr.ToString(), sMsg + Environment.NewLine));
                else
                    mivaTec.ELLogger.WriteTrace(sMsg, -1, -1, ttype, switcht.DisplayName);

                // EvenLogSwitch is compared by its raw Level and not by the TRACE. setting, so
                // event-log output is controlled by config switches only.
                if (EvenLogSwitch.Level >= tr)
                {
                    WriteEvent(tr, sMsg, switcht, errorId);
                }
            }
        }

        /// <summary>
        /// The setting value -1 means use the switch's configured level. Values 0 to 4 set the
        /// TraceLevel directly. Any other number, or any non-numeric text, leaves the level Off and
        /// silences the switch.
        /// </summary>
        private static TraceLevel GetTraceLevelFromSetting(TraceSwitch switcht)
        {
            TraceLevel tLev = TraceLevel.Off;
            string sSetting = xcCache.GetAppSettings("TRACE." + switcht.DisplayName, true);
            if (!string.IsNullOrEmpty(sSetting))
            {
                try
                {
                    int nLev = -2;
                    if (int.TryParse(sSetting, out nLev))
                    {
                        if (nLev == -1)
                        {
                            tLev = switcht.Level;
                        }
                        else if (nLev >= (int)TraceLevel.Off && nLev <= (int)TraceLevel.Verbose)
                        {
                            tLev = (TraceLevel)Enum.Parse(typeof(TraceLevel), sSetting, true);
                        }
                    }
                }
                catch (Exception)
                {
                    tLev = switcht.Level;
                }
            }
            else
            {
                tLev = switcht.Level;
            }
            return tLev;
        }

        /// <summary>
        /// Expects text such as "&lt;time&gt; Severity: Warning Switch: X Message: text". It splits
        /// out the severity and the switch name, then keeps the time and the message body. The
        /// labels are 9, 7 and 8 characters long. If "Message:" is absent, messageIndex is -1, so
        /// Substring(7) drops the first seven characters of the text instead. A severity that is
        /// not a TraceEventType name other than "Info" throws from Enum.Parse.
        /// </summary>
        public static void WriteTraceFromHosted(string sMsg)
        {
            string switchName = "General";
            int severityIndex = sMsg.IndexOf("Severity:");
            int switchIndex = sMsg.IndexOf("Switch:");
            int messageIndex = sMsg.IndexOf("Message:");
            string sev = "Error";
            if (severityIndex > 0 && switchIndex > severityIndex)
            {
                sev = sMsg.Substring(severityIndex + 9, switchIndex - (severityIndex + 9)).Trim();
                if (messageIndex > switchIndex)
                {
                    switchName = sMsg.Substring(switchIndex + 7, messageIndex - (switchIndex + 7)).Trim();
                }
                sMsg = "Server time: " + sMsg.Substring(0, severityIndex) + " " + sMsg.Substring(messageIndex + 8);
            }
            TraceEventType ttype = sev == "Info" ? TraceEventType.Information : (TraceEventType)Enum.Parse(typeof(TraceEventType), sev, true);
            mivaTec.ELLogger.WriteTrace(sMsg, -1, -1, ttype, switchName);

        }

        /// <summary>
        /// The log name and the source name come from the switch, and writing under elevated
        /// privileges lets the entry be written from a low-privilege request identity.
        /// </summary>
        public static void WriteEvent(TraceLevel tr, string sMsg, TraceSwitch switcht, int errorId)
        {
            EventLog evLog = new EventLog();
            evLog.Source = switcht.DisplayName;
            evLog.Log = "ControlPoint";

            EventLogEntryType evType = EventLogEntryType.Error;
            // The mapping is Error or Off to Error, Warning to Warning, and Info or Verbose to
            // Information.
            if (tr > TraceLevel.Error)
            {
                if (tr == TraceLevel.Warning)
                    evType = EventLogEntryType.Warning;
                else
                    evType = EventLogEntryType.Information;
            }
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                if (errorId == 0)
                    evLog.WriteEntry(sMsg, evType);
                else
                    evLog.WriteEntry(sMsg, evType, errorId);
            });
        }

        /// <summary>
        /// Resets startExecution to MinValue so a second call for the same timer logs nothing.
        /// Duration makes a clock step backwards print as a positive span.
        /// </summary>
        public static void WriteEndTime(ref DateTime startExecution, TraceLevel tr, string sTitle, TraceSwitch switcht)
        {
            if (startExecution != DateTime.MinValue)
            {
                WriteTrace(tr, sTitle + " - Execution took: " + (DateTime.Now - startExecution).Duration().ToString(), switcht);
                startExecution = DateTime.MinValue;
            }
        }

        private static string GenerateStopwatchKey(string method, string key)
        {
            return method + "_" + key;
        }

        private static bool TryAddStopwatch(string key)
        {
            if (LoggingStopWatch.ContainsKey(key))
                return false;

            LoggingStopWatch.Add(key, new Stopwatch());
            return true;
        }

        private static bool TryGetStopwatch(string key, out Stopwatch sw)
        {
            if (LoggingStopWatch.ContainsKey(key))
            {
                sw = LoggingStopWatch[key];
                return true;
            }

            sw = null;
            return false;
        }

        /// <summary>
        /// Writes one Info line for each "trace.*" key in the cached settings table. The switch
        /// name is the part after the first dot. Does nothing outside a web request or before the
        /// table is cached.
        /// </summary>
        public static void TestAllSwitches(bool testLogging)
        {
            if (HttpContext.Current != null)
            {
                var itemList = (Dictionary<string, string>)HttpContext.Current.Cache.Get("ControlPointSettings");
                if (itemList != null)
                {
                    var list = from k in itemList.Keys where k.ToLower().StartsWith("trace.") select new { k = k, index = k.IndexOf(".") };

                    foreach (var theSwitchName in from k in list select k.k.Substring(k.index + 1))
                    {
                        LoggingUtil.WriteTrace(TraceLevel.Info, "This is a test of the trace switch", new TraceSwitch(theSwitchName, ""));
                    }
                }
            }
        }

        /// <summary>Where an error goes besides the trace.</summary>
        public enum ERROR_LOGGING_OPTION
        {
            DatabaseAlso_SpecialCase,
            DatabaseAlso_SpecialCaseTraverse
        }

        /// <summary>
        /// Writes the trace as the other overloads do. The product ships no statement for its error
        /// log table, so the database options write the trace only.
        /// </summary>
        public static void WriteTrace(TraceLevel tr, string sMsg, TraceSwitch switcht, ERROR_LOGGING_OPTION option)
        {
            WriteTrace(tr, sMsg, switcht, 0);
        }
    }

    /// <summary>
    /// Enterprise Library listener that forwards entries to the farm ULS log via LoggingService.
    /// Plain Write and WriteLine calls are dropped.
    /// </summary>
    [Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ConfigurationElementType(typeof(Microsoft.Practices.EnterpriseLibrary.Logging.Configuration.CustomTraceListenerData))]
    public class SharepointTraceListener : Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners.CustomTraceListener
    {
        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            Microsoft.Practices.EnterpriseLibrary.Logging.LogEntry lEntry = data as Microsoft.Practices.EnterpriseLibrary.Logging.LogEntry;
            TraceSeverity traceSeverity = TraceSeverity.None;

            //Convert TraceEventType to TraceSeverity
            ConvertTraceEventTypeToTraceSeverity(eventType, ref traceSeverity);

            // Non-LogEntry data is always logged at High, whatever the event type. A null data
            // value throws on ToString.
            if (lEntry != null && Formatter != null)
            {
                // We need to write all messages to ULS Log
                LoggingService.LogMessage(Formatter.Format(lEntry), traceSeverity);
            }
            else
            {
                // if the Trace message is not EntLib LogEntry, then it just prints a ToString() message into the ULS Log
                LoggingService.LogMessage(data.ToString(), TraceSeverity.High);
            }
        }

        /// <summary>
        /// Event types not listed keep the caller's initial value of None.
        /// </summary>
        private void ConvertTraceEventTypeToTraceSeverity(TraceEventType t, ref TraceSeverity traceSeverity)
        {
            if (TraceEventType.Critical == t || TraceEventType.Error == t)
                traceSeverity = TraceSeverity.High;
            if (TraceEventType.Information == t || TraceEventType.Warning == t)
                traceSeverity = TraceSeverity.Medium;
            if (TraceEventType.Verbose == t)
                traceSeverity = TraceSeverity.Verbose;
            if (TraceEventType.Resume == t || TraceEventType.Start == t ||
                TraceEventType.Stop == t || TraceEventType.Suspend == t || TraceEventType.Transfer == t)
                traceSeverity = TraceSeverity.Monitorable;
        }

        public override void Write(string message)
        {
        }

        public override void WriteLine(string message)
        {
        }
    }

    public sealed class LoggingService : SPDiagnosticsServiceBase
    {
        /// <summary>
        /// Manages single instance of the LoggingService. Adopted to ensure a thread-safe singleton based
        /// on the Double-Check pattern.
        /// </summary>
        private static volatile LoggingService instance;

        //Object used to lock for single instance creation of the Logging Service
        private static object syncRoot = new object();

        /// <summary>
        /// Constructor of the LoggingService
        /// </summary>
        private LoggingService()
            : base(LoggingConstants.DiagnosticAreaName, SPFarm.Local)
        { }

        /// <summary>
        /// Property to expose the singleton instance of LoggingService
        /// </summary>
        public static LoggingService Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new LoggingService();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Provides a collection of diagnostic areas associated with the object
        /// </summary>
        /// <returns>
        /// Collection of all diagnostic areas associated with the configuration or persisted object
        /// </returns>
        protected override IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            // Creating a new Collection of Categories
            List<SPDiagnosticsCategory> diagnosticsCategories = new List<SPDiagnosticsCategory>
            {
                new SPDiagnosticsCategory(LoggingConstants.CategoryName, TraceSeverity.Medium, EventSeverity.Error)
            };

            // Creating new list of all SPDiagnosticsArea
            List<SPDiagnosticsArea> areas = new List<SPDiagnosticsArea>
            {
                new SPDiagnosticsArea(LoggingConstants.DiagnosticAreaName, diagnosticsCategories)
            };

            return areas;
        }

        /// <summary>
        /// Writes a message to the Sharepoint ULS Log
        /// </summary>
        /// <param name="message">The message to Log</param>
        public static void LogMessage(string message, TraceSeverity tsSeverity)
        {
            try
            {
                // LoggingService swallows any failure, including a missing area or category, so
                // logging can never break the caller.
                SPDiagnosticsCategory traceCategory = Instance.Areas[LoggingConstants.DiagnosticAreaName].
                                        Categories[LoggingConstants.CategoryName];
                Instance.WriteTrace(LoggingConstants.EventID, traceCategory,
                        tsSeverity, message);
            }
            catch (Exception)
            {
            }
        }
    }

    public static class LoggingConstants
    {
        /// <summary>
        /// Name of the diagnostics area to be logged in Sharepoint ULS with
        /// </summary>
        public static string DiagnosticAreaName = "ControlPoint";

        /// <summary>
        /// Name of the Category to be associated with ULS Logs while logging
        /// </summary>
        public static string CategoryName = "ControlPoint Logging Service";

        /// <summary>
        /// Executable name that will be logged to ULS
        /// </summary>
        public static string ExeName = "xcAdmin";

        /// <summary>
        /// Event ID that will be written to ULS. Some tools (Like NetIQ) utilizes EventID
        /// to catch the events that are interesting to them.
        /// </summary>
        public static UInt32 EventID = 0xFFFFFFFF;

        /// <summary>
        /// An ID that could be possibly used to link events from various systems. This ID needs to
        /// be Globally Unique for a farm. Use Guid.Empty if you do not want to use this feature
        /// </summary>
        public static Guid CorrelationId = Guid.Empty;
    }
}
