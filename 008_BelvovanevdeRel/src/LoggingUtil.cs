/*
 * Writes log lines to the SharePoint trace log through LoggingService. LogMessage parses the
 * category case-insensitively as a TraceEventType and maps it to a trace severity, so "warning"
 * gives Warning and then Medium; a name that is not a TraceEventType makes Enum.Parse throw.
 * LogException writes the exception message and stack trace at High.
 */
using System;
using System.Diagnostics;
using Microsoft.SharePoint;

using TalvoNex.SharePoint.Diagnostics;
using Belvovan.CPCommon;

namespace Belvovan.evdeRel
{
    public static class LoggingUtil
    {
        public const string RUNNINGMODE = "RUNNINGMODE";
        public const string CONTROLPOINT_CONFIGURATION_LIST = "ControlPoint Settings";


        public static void LogMessage(string logfile, string category, string message)
        {
            TraceEventType traceEventType = (TraceEventType)Enum.Parse(typeof(TraceEventType), category, true);
            Microsoft.SharePoint.Administration.TraceSeverity traceSeverity = new Microsoft.SharePoint.Administration.TraceSeverity();
            ConvertTraceEventTypeToTraceSeverity(traceEventType, ref traceSeverity);
            LoggingService.LogMessage(message, traceSeverity);
            return;
        }

        public static void LogException(string logfile, Exception exc)
        {
            string message = String.Format("{0}\r\n{1}", exc.Message, exc.StackTrace);
            LoggingService.LogMessage(message, Microsoft.SharePoint.Administration.TraceSeverity.High);
            return;
        }

        /// <summary>
        /// The checks do not overlap, so at most one assignment runs, and every named
        /// TraceEventType matches one of them; a value that matches none leaves the caller's
        /// initial value unchanged.
        /// </summary>
        private static void ConvertTraceEventTypeToTraceSeverity
            (TraceEventType t, ref Microsoft.SharePoint.Administration.TraceSeverity traceSeverity)
        {
            if (TraceEventType.Critical == t || TraceEventType.Error == t)
                traceSeverity = Microsoft.SharePoint.Administration.TraceSeverity.High;
            if (TraceEventType.Information == t || TraceEventType.Warning == t)
                traceSeverity = Microsoft.SharePoint.Administration.TraceSeverity.Medium;
            if (TraceEventType.Verbose == t)
                traceSeverity = Microsoft.SharePoint.Administration.TraceSeverity.Verbose;
            if (TraceEventType.Resume == t || TraceEventType.Start == t || TraceEventType.Stop == t ||
                TraceEventType.Suspend == t || TraceEventType.Transfer == t)
                traceSeverity = Microsoft.SharePoint.Administration.TraceSeverity.Monitorable;

        }
    }
}
