/*
 * Serializable description of one log file from LogCommon.GetLogFiles: name, full path, type, and
 * earliest and latest file times.
 */
using System;


namespace Belvovan.Core.Logic.CPLog
{
	[Serializable]
	public class LogFile : galsaRio.Logic.ActionDataHolder, ILogFile
	{
		public String LogName { get; set; }
		public String LogFullName { get; set; }
		public LogCommon.LogFileType LogType { get; set; }
		public DateTime Created { get; set; }
		public DateTime LastModified { get; set; }
	}
}
