/*
 * Writes timestamped lines to a weekly log file beside the running executable, through one shared
 * instance. The file is opened lazily: the first WriteLine after construction or after Close calls
 * OpenLog. OpenLog picks the file name, moves an oversized file aside and opens the file for
 * writing. WriteTrace checks each message against a per-category level, which
 * GetTraceLevelFromSetting reads again from an XML file beside the executable on every call. Close
 * releases the writer and the stream, so the next write reopens the file and works out its name
 * again.
 */
using System;

using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Globalization;

namespace DiscoveryService.Framework
{
    internal class Log
    {
        /// <summary>
        /// Created on first access to Instance and never replaced, so every caller shares the same
        /// open file.
        /// </summary>
        private static Log _instance;
        private FileStream _fileStream;
        /// <summary>
        /// Both are null until OpenLog runs and again after Close; WriteLine takes a null writer as
        /// the signal to reopen.
        /// </summary>
        private StreamWriter _streamWriter;

        /// <summary>
        /// Set by OpenLog to the executable's file name without its folder or the .exe part, e.g.
        /// ...\Disc.exe gives Disc.
        /// </summary>
        public string ModuleName { get; set; }

        /// <summary>
        /// Private, so instances come only from Instance.
        /// </summary>
        private Log()
        {
            
        }

        public static Log Instance
        {
            get
            {
                // Created on first use; later reads return the same object.
                if (_instance == null)
                {
                    _instance = new Log();
                }
            
                return _instance;
            }
        }

        /// <summary>
        /// Opens the session log for writing
        /// </summary>
        public void OpenLog()
        {
            string sLogFullFileName = "";
            string sApplicationFullFileName = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // The assembly path must contain .exe. With no match, IndexOf returns -1 and
            // Substring(0, -1) throws, so OpenLog fails.
            int exeIndex = sApplicationFullFileName.IndexOf(".exe");


            sApplicationFullFileName = sApplicationFullFileName.Substring(0, exeIndex);

            // A backslash is the only folder separator recognised. The full path without .exe
            // stays in sApplicationFullFileName and becomes the prefix of the log file name.
            int lastSeparator = sApplicationFullFileName.LastIndexOf('\\');
            ModuleName = sApplicationFullFileName.Substring(lastSeparator + 1);

            DateTimeFormatInfo dtfi = DateTimeFormatInfo.CurrentInfo;
            DateTime now = DateTime.Now;
            // The week number follows the current culture's calendar rule and first day of week,
            // so one date can fall in different weeks under different cultures.
            int weekOfYear = dtfi.Calendar.GetWeekOfYear(now, dtfi.CalendarWeekRule, dtfi.FirstDayOfWeek);
            // Example: ...\Disc.exe in week 12 gives ...\Disc12, then the MMMyyyy text in the
            // current culture, then .log. A new file therefore starts each week.
            sLogFullFileName = sApplicationFullFileName + weekOfYear + now.ToString("MMMyyyy") + ".log";

            // A file of 10,000,000 bytes or more is renamed with a millisecond timestamp suffix.
            // That frees the original name, and the code below creates it anew.
            if (File.Exists(sLogFullFileName) && new FileInfo(sLogFullFileName).Length >= 10000000)
            {
                //rename the current log file so that we can start fresh and not loose error information
                string sNewFilename = sApplicationFullFileName + weekOfYear + now.ToString("MMMyyyy") + "_" + now.ToString("yyyyMMddTHHmmssfff") + ".log";
                File.Move(sLogFullFileName, sNewFilename);
            }

            // CreateNew is used only when the file is absent; otherwise new lines are appended to
            // the existing content.
            FileMode fmRequired = (!File.Exists(sLogFullFileName)) ? FileMode.CreateNew : FileMode.Append;
                        
            // FileShare.Read lets other processes read the log while it is open here, but not
            // write to it.
            _fileStream = new FileStream(sLogFullFileName, fmRequired, FileAccess.Write, FileShare.Read);
            _streamWriter = new StreamWriter(_fileStream);
        }

        /// <summary>
        /// Writes the details to the underlying log file if write is enabled
        /// </summary>
        public void WriteTrace(System.Diagnostics.TraceLevel tr, string LogMsg, TraceSwitches switcht, bool timeStamp = true)
        {
            
            // Lower TraceLevel values are stricter, from Off 0 to Verbose 4. Example: a switch set
            // to 3 (Info) passes Error and Info messages but drops Verbose ones, and Off drops
            // everything.
            if (GetTraceLevelFromSetting(switcht) >= tr)
            {
                // Line layout before the optional timestamp is: switch name, level name, message,
                // separated by commas.
                string msg = String.Format("{0},{1},{2}", switcht, tr.ToString(), LogMsg);
                WriteLine(msg, timeStamp);
            }
        }

        private System.Diagnostics.TraceLevel GetTraceLevelFromSetting(TraceSwitches setting)
        {
            // Off is returned for a missing file, a read or deserialize failure, or a value
            // outside 0 to 4, which silences that switch.
            System.Diagnostics.TraceLevel tl = System.Diagnostics.TraceLevel.Off;
            
            string sApplicationFullFileName = System.Reflection.Assembly.GetExecutingAssembly().Location;
            int exeIndex = sApplicationFullFileName.IndexOf(".exe");

            sApplicationFullFileName = sApplicationFullFileName.Substring(0, exeIndex) + ".xml";

            // The file is read and deserialized afresh on every call, so edits to the XML apply
            // from the next trace on.
            XmlSerializer xs = new XmlSerializer(typeof(ServiceConfig));
            ServiceConfig serviceConfig = new ServiceConfig();

            if (File.Exists(sApplicationFullFileName))
            {
                try
                {
                    TextReader SettingsReader = new StreamReader(sApplicationFullFileName);
                    serviceConfig = xs.Deserialize(SettingsReader) as ServiceConfig;
                    SettingsReader.Close();

                    try
                    {
                        // -2 lies outside the accepted range, so a switch with no case below
                        // leaves the level at Off.
                        int pcTL = -2;

                        switch (setting)
                        {
                            case TraceSwitches.TraverseHierarchy:
                                pcTL = serviceConfig.Switches.TraverseHierarchy;
                                break;
                            case TraceSwitches.TraverseSiteInfo:
                                pcTL = serviceConfig.Switches.TraverseSiteInfo;
                                break;
                            case TraceSwitches.TraverseUserRights:
                                pcTL = serviceConfig.Switches.TraverseUserRights;
                                break;
                            case TraceSwitches.TraverseWapRights:
                                pcTL = serviceConfig.Switches.TraverseWapRights;
                                break;
                            case TraceSwitches.GeneralTrace:
                                pcTL = serviceConfig.Switches.GeneralTrace;
                                break;
                            case TraceSwitches.DatabaseTiming:
                                pcTL = serviceConfig.Switches.DatabaseTiming;
                                break;
                            case TraceSwitches.Statistics:
                                pcTL = serviceConfig.Switches.Statistics;
                                break;
                            case TraceSwitches.CPUsers:
                                pcTL = serviceConfig.Switches.ControlPointUsers;
                                break;
                            case TraceSwitches.BAUsers:
                                pcTL = serviceConfig.Switches.BusinessAdminUsers;
                                break;
                        }

                        // Only 0 to 4 map onto TraceLevel members; parsing the number as text
                        // gives the matching member.
                        if (pcTL >=0 && pcTL <=4)
                        {
                            tl = (TraceLevel)Enum.Parse(typeof(TraceLevel), pcTL.ToString(), true);
                        }
                    }
                    catch
                    {
                        
                    }
                }
                catch (Exception)
                {
                    //Problem with reading file, ignore for now
                }

            }


            return tl;
        }

        /// <summary>
        /// Writes the details to the underlying log file
        /// </summary>
        public void WriteLine(string LogMsg, bool timeStamp = true )
        {
            // Lazy open: this covers the first write and any write after Close.
            if (_streamWriter == null)
            {
                OpenLog();
            }


            // Moves the stream to the end before each line, so text always goes after the existing
            // content.
            _streamWriter.BaseStream.Seek(0, SeekOrigin.End);

            string sLogMsg = LogMsg;
            if (timeStamp)
            {
                // The prefix uses the local clock in yyyy-MM-dd HH:mm:ss, so a WriteTrace line
                // becomes time,switch,level,message.
                sLogMsg = String.Format("{0},{1}", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), sLogMsg);
            }
            _streamWriter.WriteLine(sLogMsg);
            // Flushed after every line, so each entry reaches the file at once instead of waiting
            // in the buffer.
            _streamWriter.Flush();

        }

        /// <summary>
        /// Terminates the logging environment and closes the file
        /// </summary>
        public void Close()
        {
            // Each member is closed and set to null only if it is open, so repeated calls do
            // nothing more. The next WriteLine reopens the file through OpenLog.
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


    }
}
