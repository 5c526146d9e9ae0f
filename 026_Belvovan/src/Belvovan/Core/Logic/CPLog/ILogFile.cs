using System;
using galsaRio;

namespace Belvovan.Core.Logic.CPLog
{
    /// <summary>
    /// Describes one log file on disk, found by matching its name against the monthly naming
    /// pattern.
    /// </summary>
    public interface ILogFile
    {
        /// <summary>
        /// The string is internal log file name, which also presented in agent log file list UI.
        /// Such as ActivityLevel_201405.log. It should follow CPLog_yyyymm.log pattern.
        /// One log file parsed to one log file and the log file name is format of ProductID_yyyymm.txt
        /// which could be find here by filtering the pattern. For example, CPLog_201405.log
        /// </summary>
        string LogName { get; set; }

        /// <summary>
        /// The full path of this log file.
        /// </summary>
        string LogFullName { get; set; }

        /// <summary>
        /// Tells which kind of log the file holds, which the parser can use to pick the column
        /// layout.
        /// </summary>
        LogCommon.LogFileType LogType { get; set; }

        DateTime Created { get; set; }

        /// <summary>
        /// Together with Created, lets callers tell whether a file changed since it was last read.
        /// </summary>
        DateTime LastModified { get; set; }
    }
}
