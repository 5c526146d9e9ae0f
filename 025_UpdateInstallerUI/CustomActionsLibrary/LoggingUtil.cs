using System;
using System.IO;

namespace CustomActionsLibrary.Logger
{
    /// <summary>
    /// The installer's log: one time-stamped line an entry, in the temp folder.
    /// </summary>
    public static class LoggingUtil
    {
        public static readonly string LogFile = Path.Combine(Path.GetTempPath(), "ControlPointOnlineInstaller.log");

        public static void WriteEntry(string message)
        {
            File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
        }
    }
}
