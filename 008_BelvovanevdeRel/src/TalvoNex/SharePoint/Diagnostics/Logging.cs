/*
 * Writes diagnostic lines to dated text files in SharePoint's diagnostic log folder, or hands them
 * to LoggingUtil instead. LogException and LogMessage go to LoggingUtil unless the farm's major
 * build is 12 or SetLogLocation has set LogToSeparateFile to true. Otherwise LogMessage formats a
 * tab-separated line and runs an instance's Write under elevated privileges. Write picks its file
 * through GetCurrentLogFile, which also prunes old files down to the diagnostics service's
 * LogsToKeep count. Because the flag is static and set only once, SetLogLocation must run before
 * logging for the separate-file route to apply.
 */
using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Belvovan.evdeRel;

namespace TalvoNex.SharePoint.Diagnostics
{
    public class Logging
    {
        internal string LogFile;
        internal string LineToLog;
        const string LogExtention = ".log";
        /// <summary>
        /// Null until SetLogLocation decides; static, so it is shared by every caller in the
        /// process.
        /// </summary>
        private static bool? LogToSeparateFile; 

        internal void Write()
        {
            try
            {
                // If GetCurrentLogFile failed and returned an empty string, AppendText throws here
                // and the catch drops the line.
                using (StreamWriter input = File.AppendText(GetCurrentLogFile(LogFile)))
                {
                    input.WriteLine(LineToLog);
                    input.Flush();
                }
            }
            catch (Exception)
            {
                
            }
        }

        public static void LogException(string logfile, Exception exc)
        {
            // A null flag counts as not true, so before SetLogLocation runs, only a version 12
            // farm writes its own files.
            if (GetFarmVersion() != 12 && LogToSeparateFile != true)
            {
                Belvovan.evdeRel.LoggingUtil.LogException(logfile, exc);
                return;
            }

            try
            {
                // The exception's type name becomes the category column, and the message and stack
                // trace go on separate lines.
                string msg = $"{exc.Message}\r\n{exc.StackTrace}";

                LogMessage(logfile, exc.GetType().ToString(), msg);
            }
            catch (Exception)
            {
                
            }
        }

        public static void LogMessage(string logfile, string category, string message)
        {
            if (GetFarmVersion() != 12 && LogToSeparateFile != true)
            {
                Belvovan.evdeRel.LoggingUtil.LogMessage(logfile, category, message);
                return;
            }

            try
            {
                // A null logfile logs nothing. PadLeft(25) right-aligns the category, so "Error"
                // gets 20 leading spaces; a null category throws and is swallowed.
                if(logfile!=null)
                    Microsoft.SharePoint.SPSecurity.RunWithElevatedPrivileges(new Logging()
                    {
                        LogFile = logfile,
                        LineToLog =
                            string.Format("{0}\t{1}\t{2}", DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"),
                                category.PadLeft(25), message)
                    }.Write);
            }
            catch (Exception)
            {

            }
        }

        private static int GetFarmVersion()
        {
            return SPFarm.Local.BuildVersion.Major;
        }

        private static string GetLogLocation()
        {
            // The configured location may contain the %CommonProgramFiles% token, which a file API
            // would not expand.
            return SPDiagnosticsService.Local.LogLocation.Replace("%CommonProgramFiles%",
                Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles));
        }

        private static string GetCurrentLogFile(string logfile)
        {
            try
            {
                DateTime currDate = DateTime.Now;
                // Yesterday's name is the threshold: any existing file that sorts after it is
                // treated as today's.
                currDate = currDate.AddDays(-1);

                var strCurDateFormat = currDate.ToString("yyyyMMdd");
                var folderPath = GetLogLocation();


                string strNewFileName = Path.Combine(folderPath, logfile
                    + "-" + strCurDateFormat
                                      + LogExtention);

                // The pattern also matches other names that start with logfile; the returned names
                // are sorted by name so the dated files run oldest to newest.
                string[] logFiles = Directory.GetFiles(folderPath, logfile + "*" + LogExtention, SearchOption.TopDirectoryOnly);

                ArrayList sortedLogFiles = new ArrayList();
                sortedLogFiles.AddRange(logFiles);
                sortedLogFiles.Sort();

                if (sortedLogFiles.Count > SPDiagnosticsService.Local.LogsToKeep)
                {
                    // Deletes from the front, which holds the oldest files. For example, with 7
                    // files and LogsToKeep 5, the loop runs for index 7 and 6 and removes two
                    // files.
                    for (int index = sortedLogFiles.Count; index > SPDiagnosticsService.Local.LogsToKeep; index--)
                    {
                        File.Delete(sortedLogFiles[0] as string);
                        sortedLogFiles.RemoveAt(0);
                    }
                }

                string logFileName = "";
                if (sortedLogFiles.Count > 0)
                {
                    var latestFile = sortedLogFiles[sortedLogFiles.Count - 1] as string;
                    // A file for yesterday compares equal rather than greater, so it is not
                    // reused, and a new file for today's date is chosen below.
                    if (String.Compare(latestFile, strNewFileName) > 0)
                        logFileName = latestFile;
                }

                if (logFileName == "")
                {
                    currDate = DateTime.Now;
                    var strDateFormat = currDate.ToString("yyyyMMdd");
                    logFileName = Path.Combine(folderPath, logfile
                                                           + "-" + strDateFormat
                                                           + LogExtention);
                }

                return logFileName;
            }
            catch (Exception)
            {
                // Write's AppendText then fails on the empty path, so the line is lost.
                return "";
            }
        }

        public static void SetLogLocation(SPWebApplication wap)
        {
            try
            {
                if (wap == null)
                {
                    // The flag is still unset at this point, so this warning follows the
                    // farm-version rule only.
                    LogMessage("BelvovanLog", "Warning", "SetLogLocation web app empty - return " );
                    return;
                }


                // It is decided once, from the first non-null web application; later calls never
                // change it. The pool name is compared case-insensitively.
                if (LogToSeparateFile == null)
                {
                    if (wap.ApplicationPool.Name.ToLower() != "belvovan" && wap.ApplicationPool.Name.ToLower()!="controlpoint")
                    {
                        LogToSeparateFile = false;
                    }
                    else
                    {
                        LogToSeparateFile = true;
                    }
                }
            }
            catch (Exception exc)
            {
                // Runs before the flag is forced to false, so this message uses whatever routing
                // applied before the failure.
                LogMessage("BelvovanLog", "Error", "SetLogLocation exception: " + exc.ToString());
                LogToSeparateFile = false;
            }

        }


    }


}
