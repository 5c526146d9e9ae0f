/*
 * Front end for logging used by the receivers and helpers. The static LogMessage parses a category
 * name into a TraceEventType, maps it to a SharePoint trace severity and forwards the text to
 * LoggingService. LogException sends the message and stack trace at High severity. The instance
 * method Write instead appends one line to a dated text file in the diagnostics log folder. For
 * that, GetCurrentLogFile picks or names the file and deletes the oldest files past the farm's
 * retention count.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using Microsoft.SharePoint.Administration;
using Belvovan.CPCommon;
using TalvoNex.SharePoint.Diagnostics;

namespace TalvoNex.SharePoint.Diagnostics
{
    /// <summary>
    /// Write reads LogFile and LineToLog, so both must be set on the instance before calling it.
    /// </summary>
    public class Logging
    {
        internal string LogFile;
        internal string LineToLog;
        private const string LogExtention = ".log";

        /// <summary>
        /// Write the custom message to the file.
        /// </summary>
        internal void Write()
        {
            // Any failure is swallowed so a logging problem never reaches the caller, including
            // the empty file name GetCurrentLogFile returns on error.
            try
            {
                //Write to log.
                using (StreamWriter mStreamWriter = File.AppendText(GetCurrentLogFile(LogFile)))
                {
                    mStreamWriter.WriteLine(LineToLog);
                    mStreamWriter.Flush();
                }
            }
            catch (Exception)
            {
                //Ignore the errors that arise while trying to write to log.
            }
            //Otherwise, throwing an exception here will end our application.
        }
        /// <summary>
        /// Logs the exception.
        /// </summary>
        /// <param name="logfile">The log file name.</param>
        /// <param name="exc">The exception to log.</param>
        public static void LogException(string logfile, Exception exc)
        {
            //Formatting the exception message as we want.
            LoggingService.LogMessage(string.Format("{0}\r\n{1}",
                exc.Message, exc.StackTrace), TraceSeverity.High);
        }

        /// <summary>
        /// Logs the message.
        /// </summary>
        /// <param name="logfile">The log file name.</param>
        /// <param name="category">The category.</param>
        /// <param name="message">The message to log.</param>
        public static void LogMessage(string logfile, string category, string message)
        {
            //Actually write it to log.
            TraceEventType ttSeverity = (TraceEventType)Enum.Parse(typeof(TraceEventType), category, true);
            // The category is parsed case-insensitively, so "warning" and "Warning" both work,
            // while an unknown name makes Enum.Parse throw to the caller. None remains only if the
            // parsed value falls in no branch of the conversion.
            TraceSeverity ts = TraceSeverity.None;
            ConvertTraceEventTypeToTraceSeverity(ttSeverity, ref ts);

            //Log the message to the ULS
            LoggingService.LogMessage(message, ts);
        }

        /// <summary>
        /// Maps Critical and Error to High, Information and Warning to Medium, Verbose to Verbose,
        /// and the five activity types to Monitorable. The sets do not overlap, so at most one
        /// assignment runs.
        /// </summary>
        private static void ConvertTraceEventTypeToTraceSeverity(TraceEventType t, ref TraceSeverity traceSeverity)
        {
            if (TraceEventType.Critical == t || TraceEventType.Error == t)
            {
                traceSeverity = TraceSeverity.High;
            }
            if (TraceEventType.Information == t || TraceEventType.Warning == t)
            {
                traceSeverity = TraceSeverity.Medium;
            }
            if (TraceEventType.Verbose == t)
            {
                traceSeverity = TraceSeverity.Verbose;
            }
            if (TraceEventType.Resume == t || TraceEventType.Start == t || TraceEventType.Stop == t || 
                TraceEventType.Suspend == t || TraceEventType.Transfer == t)
            {
                traceSeverity = TraceSeverity.Monitorable;
            }
        }

        #region Private
        private static string GetLogLocation()
        {
            string logpath = Microsoft.SharePoint.Administration.SPDiagnosticsService.Local.LogLocation;
            // Only the %CommonProgramFiles% token in the configured location is expanded; any
            // other environment token stays as written.
            logpath = logpath.Replace("%CommonProgramFiles%", Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles));
            return logpath;
        }

        private static string GetCurrentLogFile(string logfile)
        {
            try
            {
                // The reference name uses yesterday's date: on day D it is logfile-(D-1).log in
                // yyyyMMdd form. It serves only as a threshold when comparing file names below.
                DateTime nToday = DateTime.Now;
                nToday = nToday.AddDays(-1);
                string sTime = nToday.ToString("yyyyMMdd");

                string path = GetLogLocation();
                string currentlogfile = Path.Combine(path, logfile + "-" + sTime + LogExtention);

                // Finds every file in that folder alone whose name starts with logfile and ends in
                // .log. Since the names embed yyyyMMdd, sorting the full paths as strings puts the
                // dated files in date order.
                string[] logfiles = Directory.GetFiles(path, logfile + "*.log", SearchOption.TopDirectoryOnly);

                ArrayList sortedlogfiles = new ArrayList();
                sortedlogfiles.AddRange(logfiles);
                sortedlogfiles.Sort();

                // Deletes from the front, oldest first, until LogsToKeep files remain: with seven
                // files and a limit of five, two are deleted.
                if (sortedlogfiles.Count > Microsoft.SharePoint.Administration.SPDiagnosticsService.Local.LogsToKeep)
                {
                    //Trim the Beginning of the log files list to keep the number of logs specified in the config.
                    for (int i = sortedlogfiles.Count; i > Microsoft.SharePoint.Administration.SPDiagnosticsService.Local.LogsToKeep; i--)
                    {
                        File.Delete(sortedlogfiles[0] as string);
                        sortedlogfiles.RemoveAt(0);
                    }
                }

                string mostRecentLogFile = "";

                if (sortedlogfiles.Count > 0)
                {
                    //Take the last file in the sorted array list as being the one that was most recently edited.
                    string curLogFilePath = sortedlogfiles[sortedlogfiles.Count - 1] as string;

                    // The newest file is reused only when its path sorts after yesterday's
                    // reference name, for example today's file. Otherwise a name carrying today's
                    // date is built below.
                    if (string.Compare(curLogFilePath, currentlogfile) > 0)
                    {
                        mostRecentLogFile = curLogFilePath;
                    }
                }

                //If All else fails, just create a new file.
                if (mostRecentLogFile == "")
                {
                    // The clock is read again so the new name carries today's date, not
                    // yesterday's.
                    nToday = DateTime.Now;
                    sTime = nToday.ToString("yyyyMMdd");
                    mostRecentLogFile = Path.Combine(path, logfile + "-" + sTime + LogExtention);
                }

                // On any error an empty name is returned instead, which makes the append in Write
                // fail and be ignored.
                return mostRecentLogFile;
            }
            catch (Exception)
            {
                //Whatever errors we encounter logging, don't put them in the log :)
                //It could be bad. Going on indefinitely and growing the log file as big as the hdd.
                return "";
            }
        }

        #endregion
    }

}
