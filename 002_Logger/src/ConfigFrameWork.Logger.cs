/*
 * Appends text lines to a log file and, separately, to the Windows event log, with all settings
 * held in static state shared by every caller. Write places each line in a "Logs" folder beside
 * the directory of AppPath, in one file per application name, week number and month. A file of
 * 10,000,000 bytes or more is renamed aside before the write. Each line opens, appends to and
 * closes the file under a lock kept per file path. WriteTrace first reads the trace level of a
 * named switch from the XML configuration loaded for AppPath, then passes the line on to
 * WriteLine.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Diagnostics;
using System.Globalization;

using ConfigFrameWork;

namespace Logger
{
    public class Log
    {
        /// <summary>
        /// Only OpenLogFile and Close use this stream and its writer; Write never touches them and
        /// opens its own stream each time.
        /// </summary>
        private static FileStream _fileStream;
        private static StreamWriter _streamWriter;

        private static Boolean _writeToFile = true;
        private static Boolean _writeToEventLog = true;
        private static Boolean _writeOnlyErrorsToEventLog = true;
        private static String _appName = "Unknown";
        private static String _appPath = "";
        private static String _dateFormat = "yyyy-MM-dd";
        private static String _dateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Maps each full log file path to its own lock object, so writes to one file are
        /// serialized while writes to different files do not block each other. Entries are added
        /// and never removed.
        /// </summary>
        private static Dictionary<String, Object> LockObjects = new Dictionary<String, Object>();

        public static Boolean WriteToFile
        {
            get { return _writeToFile; }
            set { _writeToFile = value; }
        }
        public static Boolean WriteToEventLog
        {
            get { return _writeToEventLog; }
            set { _writeToEventLog = value; }
        }
        public static Boolean WriteOnlyErrorsToEventLog
        {
            get { return _writeOnlyErrorsToEventLog; }
            set { _writeOnlyErrorsToEventLog = value; }
        }
        public static String AppName
        {
            get { return _appName; }
            set { _appName = value; }
        }
        public static String AppPath
        {
            get { return _appPath; }
            set { _appPath = value; }
        }
        public static String DateFormat
        {
            get { return _dateFormat; }
            set { _dateFormat = value; }
        }
        public static String DateTimeFormat
        {
            get { return _dateTimeFormat; }
            set { _dateTimeFormat = value; }
        }

        public enum EventType
        {
            WARNING = 0,
            ERROR,
            INFORMATION
        }

        /// <summary>
        /// The timestamp uses a fixed format rather than DateTimeFormat, giving lines such as
        /// "timestamp,message".
        /// </summary>
        public static void WriteLine(String mess, Boolean timeStamp = true)
        {
            String _mess = mess;
            if (timeStamp) _mess = String.Format("{0},{1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), _mess);
            Write(_mess);
        }

        /// <summary>
        /// The event type goes first, giving "ERROR,timestamp,message", or "ERROR,message" when
        /// timeStamp is false.
        /// </summary>
        public static void WriteLine(String mess, Log.EventType type, int id, Boolean timeStamp = true)
        {
            String _mess = mess;
            if (timeStamp)
            {
                _mess = String.Format("{0},{1},{2}", type.ToString(), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), _mess);
            }
            else
            {
                _mess = String.Format("{0},{1}", type.ToString(), mess);
            }
            Write(_mess);
        }

        /// <summary>
        /// The file path is recomputed on every call, so a new week or month moves output to a new
        /// file with no other state to reset.
        /// </summary>
        public static void Write(String message)
        {
            String dirPath = Path.GetDirectoryName(AppPath);
            String appName = Path.GetFileNameWithoutExtension(AppPath);
            String fileName = String.Empty;
            String logFolder = Path.Combine(dirPath, "Logs");

            if (!Directory.Exists(logFolder))
            {
                Directory.CreateDirectory(logFolder);
            }

            DateTimeFormatInfo dfi = DateTimeFormatInfo.CurrentInfo;
            DateTime now = DateTime.Now;
            // The week number follows the current culture's calendar rule and first day of week,
            // so the same date can map to different files under different cultures.
            int week = dfi.Calendar.GetWeekOfYear(now, dfi.CalendarWeekRule, dfi.FirstDayOfWeek);

            // For an AppPath whose file is Agent.exe in week 7, this gives Logs\Agent7 plus the
            // culture's abbreviated month name and the four-digit year, with a .log extension.
            fileName = String.Format(@"{0}\{1}{2}{3}.log", logFolder, appName, week, now.ToString("MMMyyyy"));
            if (File.Exists(fileName))
            {
                FileInfo fileInfo = new FileInfo(fileName);
                // Rotation renames the full file with a suffix down to milliseconds, so the write
                // below starts a fresh file under the original name.
                if (fileInfo.Length >= 10000000)
                {
                    String fileNameArchive = String.Format(@"{0}\{1}{2}{3}_{4}.log", logFolder, appName, week, now.ToString("MMMyyyy"), now.ToString("yyyyMMddTHHmmssfff"));
                    File.Move(fileName, fileNameArchive);
                }
            }

            Object currLockObj;
            // The dictionary itself is locked only long enough to fetch or create the per-file
            // lock, which keeps the file write outside this shorter lock.
            lock (LockObjects)
            {
                if (!LockObjects.ContainsKey(fileName))
                {
                    LockObjects.Add(fileName, new Object());
                }
                currLockObj = LockObjects[fileName];
            }

            lock (currLockObj)
            {
                // Append adds to an existing file, and CreateNew is used only when the file is
                // absent, including just after rotation.
                FileMode mode = File.Exists(fileName) ? FileMode.Append : FileMode.CreateNew;
                // FileShare.ReadWrite lets others read the log while this write holds the file open,
                // and lets this write open it while OpenLogFile holds it.
                using (FileStream fileStream = new FileStream(fileName, mode, FileAccess.Write, FileShare.ReadWrite, 4096, FileOptions.None))
                {
                    using (StreamWriter streamWriter = new StreamWriter(fileStream))
                    {
                        streamWriter.WriteLine(message);
                    }
                }
            }
        }

        public static void WriteTrace(TraceLevel tr, String LogMsg, ServiceConfiguration.TraceSwitches switcht, Boolean timeStamp = true)
        {
            // TraceLevel runs Off=0, Error=1, Warning=2, Info=3, Verbose=4, so a switch set to 3
            // writes Error, Warning and Info lines and skips Verbose ones.
            if (GetTraceLevelFromSetting(switcht) >= tr)
            {
                // The line written is "switchName,level,message", with the usual timestamp
                // prepended by WriteLine.
                WriteLine(String.Format("{0},{1},{2}", switcht, tr.ToString(), LogMsg), timeStamp);
            }
        }

        #region EVENT LOG FILE

        public static void WriteLineToEventLog(String mess, Log.EventType type, String dtf, int id)
        {
            try
            {
                // With WriteOnlyErrorsToEventLog set, only ERROR entries reach the event log, and
                // warnings and information are dropped here.
                if (type != Log.EventType.ERROR && Log.WriteOnlyErrorsToEventLog) return;

                using (EventLog eventLog = new EventLog(""))
                {
                // Creating a missing source registers it under the Application log, and that needs
                // elevated rights; when it fails, control goes to the catch blocks below.
                if (!EventLog.SourceExists(Log.AppName))
                {
                    EventLog.CreateEventSource(Log.AppName, "Application");
                }
                eventLog.Source = Log.AppName;
                eventLog.EnableRaisingEvents = true;

                // Error is the default, which only matters for a type value outside the three
                // named cases.
                EventLogEntryType elType = EventLogEntryType.Error;
                switch (type)
                {
                    case Log.EventType.ERROR:
                        elType = EventLogEntryType.Error;
                        break;
                    case Log.EventType.INFORMATION:
                        elType = EventLogEntryType.Information;
                        break;
                    case Log.EventType.WARNING:
                        elType = EventLogEntryType.Warning;
                        break;
                }

                eventLog.WriteEntry(mess, elType, id);
                }
            }
            catch (System.Security.SecurityException sEx)
            {
                // Failures are reported only to the file, and only when file logging is enabled;
                // in both catch blocks WriteToEventLog is then switched off, otherwise the
                // exception is simply swallowed.
                if (Log.WriteToFile)
                {
                    Log.WriteLine(String.Format("Security Exeption: {0}", sEx.Message), Log.EventType.ERROR, id, true);
                    Log.WriteLine("Run this software as Administrator once to solve the problem.", Log.EventType.INFORMATION, id, true);
                    Log.WriteLine("Event log entries have been disabled.", Log.EventType.INFORMATION, id, true);
                    Log.WriteToEventLog = false;
                }
            }
            catch (Exception ex)
            {
                if (Log.WriteToFile)
                {
                    Log.WriteLine(ex.Message, Log.EventType.ERROR, id, true);
                    Log.WriteLine("Event log entries have been disabled.", Log.EventType.INFORMATION, id, true);
                    Log.WriteToEventLog = false;
                }
            }
        }

        #endregion EVENT FILE LOG

        #region PRIVATE SUPPORT METHODS


        /// <summary>
        /// Returns Off unless the configured value for the switch is 0 through 4. For example 4
        /// gives Verbose, while 7 or -1 gives Off.
        /// </summary>
        private static TraceLevel GetTraceLevelFromSetting(ServiceConfiguration.TraceSwitches setting)
        {
            TraceLevel tl = TraceLevel.Off;

            // The XML configuration is loaded again on every trace call, and this load sits
            // outside the try, so its exceptions reach the caller of WriteTrace.
            ServiceConfig scf = ServiceConfiguration.GetXmlConfig(Log.AppPath);
            try
            {
                int i = -1;
                switch (setting)
                {
                    case ServiceConfiguration.TraceSwitches.DatabaseTiming:
                        i = scf.Switches.DatabaseTiming;
                        break;
                    case ServiceConfiguration.TraceSwitches.GeneralTrace:
                        i = scf.Switches.GeneralTrace;
                        break;
                }

                // Parsing the number as a string maps it onto the TraceLevel member with that
                // value; a switch not handled above leaves i at -1 and so gives Off.
                if (i > -1 && i < 5) tl = (TraceLevel)Enum.Parse(typeof(TraceLevel), i.ToString(), true);
            }
            catch
            {
                // A failure while reading the switch is logged to the file, and the level stays
                // Off.
                Log.WriteLine(String.Format("Can't Get {0} setting", setting.ToString()));
            }

            return tl;
        }

        /// <summary>
        /// Builds and rotates the file name exactly as Write does, then keeps a stream to that file
        /// in the static fields until Close releases it.
        /// </summary>
        public static void OpenLogFile()
        {
            String dirPath = Path.GetDirectoryName(AppPath);
            String appName = Path.GetFileNameWithoutExtension(AppPath);
            String fileName = String.Empty;
            String logFolder = Path.Combine(dirPath, "Logs");

            if (!Directory.Exists(logFolder))
            {
                Directory.CreateDirectory(logFolder);
            }

            DateTimeFormatInfo dfi = DateTimeFormatInfo.CurrentInfo;
            DateTime now = DateTime.Now;
            int week = dfi.Calendar.GetWeekOfYear(now, dfi.CalendarWeekRule, dfi.FirstDayOfWeek);

            fileName = String.Format(@"{0}\{1}{2}{3}.log", logFolder, appName, week, now.ToString("MMMyyyy"));
            if (File.Exists(fileName))
            {
                FileInfo fileInfo = new FileInfo(fileName);
                if (fileInfo.Length >= 10000000)
                {
                    String fileNameArchive = String.Format(@"{0}\{1}{2}{3}_{4}.log", logFolder, appName, week, now.ToString("MMMyyyy"), now.ToString("yyyyMMddTHHmmssfff"));
                    File.Move(fileName, fileNameArchive);
                }
            }

            FileMode mode = File.Exists(fileName) ? FileMode.Append : FileMode.CreateNew;
            // Unlike Write, this stream stays open until Close is called; it shares writing so
            // that Write can still append to the file meanwhile.
            _fileStream = new FileStream(fileName, mode, FileAccess.Write, FileShare.ReadWrite);
            _streamWriter = new StreamWriter(_fileStream);
        }


        /// <summary>
        /// The writer is closed before the stream so that its buffered text is flushed first, and
        /// each field is nulled so a second call does nothing.
        /// </summary>
        public static void Close()
        {
            if (_streamWriter != null)
            {
                _streamWriter.Close();
                _streamWriter = null;
            }
            if (_fileStream != null)
            {
                _fileStream.Close();
                _fileStream = null;
            }
        }

        /// <summary>
        /// Unlike WriteLine, these helpers format with the configurable DateTimeFormat and
        /// DateFormat properties.
        /// </summary>
        private static String GetDateTime(DateTime datetime)
        {
            return datetime.ToString(Log.DateTimeFormat);
        }

        private static String GetDate(DateTime datetime)
        {
            return datetime.ToString(Log.DateFormat);
        }

        #endregion PRIVATE SUPPORT METODS
    }
}
