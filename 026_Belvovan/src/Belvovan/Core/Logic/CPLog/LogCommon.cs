/*
 * Finds log folders and log files for three kinds of log: SharePoint ULS logs, the application's
 * own xcadmin logs and IIS logs. It also lists the filter names allowed for each type, converts
 * parsed content to a DataSet, reads files line by line, and wraps IISLogEntryHelper. File-system
 * and IIS lookups run inside xcSecurity.RunWithElevatedPrivileges, and most lookups return null or
 * an empty string on failure instead of throwing. Along the main path, GetLogFiles calls
 * GetLogFileList, which asks GetLogLocation for the folder and lists its *.log files; GetLogFiles
 * then keeps those whose names start with the type's prefix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Web;
using System.Linq;
using System.Security.Authentication;
using System.Diagnostics;
using System.Management;
using System.Threading;
using Belvovan.SPAccessAdmin;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint;
using System.Data;
using System.DirectoryServices;

namespace Belvovan.Core.Logic.CPLog
{
    public class LogCommon
    {	

		/// <summary>
		/// Subfolder name appended to the application root, or to the LAYOUTS path, when locating
		/// xcadmin logs.
		/// </summary>
		private static String logDirectory = "log";
		/// <summary>
		/// Extension turned into the "*.log" search pattern in GetLogFileList.
		/// </summary>
		private static String logExtension =  ".log";


		/// <summary>
		/// Filterable fields named after CPLogContent's properties (EventId differs in case from
		/// EventID), plus All; GetLogFilters returns them as strings, so renaming a member changes
		/// the filter names callers see.
		/// </summary>
		[DataContract]
        public enum FilterType
        {
            [EnumMember]
            All,
            [EnumMember]
            Timestamp,
            [EnumMember]
            Process,
            [EnumMember]
            Thread,
            [EnumMember]
            Product,
            [EnumMember]
            Category,
            [EnumMember]
            EventId,
            [EnumMember]
            Level,
            [EnumMember]
            Correlation,
            [EnumMember]
            Message,
            [EnumMember]
            SourceIpAddress,
            [EnumMember]
            Method,
            [EnumMember]
            UriStem,
            [EnumMember]
            UriQuery,
            [EnumMember]
            Port,
            [EnumMember]
            Username,
            [EnumMember]
            ClientIpAddress,
            [EnumMember]
            UserAgent,
            [EnumMember]
            Referrer,
            [EnumMember]
            HttpStatus,
            [EnumMember]
            ProtocolSubstatus,
            [EnumMember]
            SystemErrorCodes,
            [EnumMember]
            ServerSentBytes,
            [EnumMember]
            ServerReceivedBytes,
            [EnumMember]
            TimeTaken
        }



        /// <summary>
        /// GetLogLocation and GetLogFiles handle ULS, XcAdmin and IIS; for the other members
        /// GetLogLocation returns an empty string.
        /// </summary>
        [DataContract]
        public enum LogFileType
        {
            [EnumMember]
            Unknown,
            [EnumMember]
            ULS,
            [EnumMember]
            XcAdmin,
            [EnumMember]
            IIS,
            [EnumMember]
            LOG,
            [EnumMember]
            InvalidLog
        }

        /// <summary>
        /// Copies only the nine ULS-style fields into a table named CPLogContent inside a new
        /// DataSet; the IIS fields are not carried over. An empty source gives a DataSet holding
        /// one empty table.
        /// </summary>
        public static DataSet ToDataSet(List<ICPLogContent> source)
        {
            DataTable dataTable = new DataTable("CPLogContent");
            dataTable.Columns.Add("Timestamp", typeof(DateTime));
            dataTable.Columns.Add("Process", typeof(string));
            dataTable.Columns.Add("Thread", typeof(string));
            dataTable.Columns.Add("Product", typeof(string));
            dataTable.Columns.Add("Category", typeof(string));
            dataTable.Columns.Add("EventID", typeof(string));
            dataTable.Columns.Add("Level", typeof(string));
            dataTable.Columns.Add("Message", typeof(string));
            dataTable.Columns.Add("Correlation", typeof(string));
            DataSet dataSet = new DataSet();
            dataSet.Tables.Add(dataTable);

            DataRow dRow;
            foreach (var value in source)
            {
                dRow = dataTable.NewRow();

                dRow["Timestamp"] = value.Timestamp;
                dRow["Process"] = value.Process;
                dRow["Thread"] = value.Thread;
                dRow["Product"] = value.Product;
                dRow["Category"] = value.Category;
                dRow["EventID"] = value.EventID;
                dRow["Level"] = value.Level;
                dRow["Message"] = value.Message;
                dRow["Correlation"] = value.Correlation;

                dataTable.Rows.Add(dRow);
            }

            return dataSet;
        }

		/// <summary>
		/// Iterator: the file is opened on the first MoveNext and lines are yielded one at a time,
		/// so a large file is never held whole in memory. The finally block runs when enumeration
		/// ends or the enumerator is disposed, as foreach does, and closes reader and stream;
		/// FileShare.ReadWrite allows reading a log that is still being written.
		/// </summary>
		public static IEnumerable<string> ReadLines(string path)
		{
			FileStream fs = null;
			StreamReader sr = null;
			try
			{
				fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				sr = new StreamReader(fs);
				String line;
				while ((line = sr.ReadLine()) != null)
				{
					yield return line;
				}
			}
			finally
			{
				if (sr != null)
				{
					sr.Close();
				}
				if (fs != null)
				{
					fs.Close();
				}
				sr = null;
				fs = null;
			}
		}

		/// <summary>
		/// Gets a list of filters for the specified log file type.
		/// </summary>
		/// <param name="type">The log file type to get filters for.</param>
		/// <returns>List of (string) filter names.</returns>
		public static List<string> GetLogFilters(LogFileType type)
		{
			List<FilterType> allFilters = new List<FilterType>();
			foreach (var fType in Enum.GetValues(typeof(FilterType)))
			{
				allFilters.Add((FilterType)fType);
			}
			List<FilterType> logTypeFilters = new List<FilterType>();
			switch (type)
			{
				case LogFileType.XcAdmin:
					logTypeFilters = XcAdminLog.LogFilterRestrictions;
					break;
				case LogFileType.ULS:
					logTypeFilters = ULSLog.LogFilterRestrictions;
					break;
				case LogFileType.IIS:
					logTypeFilters = IISLog.LogFilterRestrictions;
					break;
			}
			List<string> filters = new List<string>();
			// A null or empty restriction list means no restriction, so ULS, whose
			// LogFilterRestrictions is null, and any type not in the switch get all 25 names, All
			// included.
			if (logTypeFilters != null && logTypeFilters.Count > 0)
			{
				// Intersect keeps the declaration order from allFilters and drops duplicates; if
				// none of the restricted values match, the result is an empty list.
				var intersected = allFilters.Intersect(logTypeFilters);
				if (intersected != null && intersected.Count() > 0)
				{
					filters.AddRange(intersected.ToList().ConvertAll(i => i.ToString()));
				}
			}
			else
			{
				filters.AddRange(allFilters.ConvertAll(i => i.ToString()));
			}
			return filters;
		}

		/// <summary>
		/// Returns null, not an empty list, when no file matches. Prefixes are compared in
		/// lowercase: "u_ex" for IIS, the lowercased machine name for ULS, and "xcadmin" for
		/// XcAdmin and every other type; on machine WFE01 a ULS file "WFE01-abc.log" is kept.
		/// </summary>
		public static List<ILogFile> GetLogFiles(Guid farmGuid, LogFileType type)
		{
			List<ILogFile> logFiles = null;
			xcSecurity.RunWithElevatedPrivileges(() =>
			{
				String filter = "xcadmin";
				switch (type)
				{
					case LogFileType.IIS:
						filter = "u_ex";
						break;
					case LogFileType.ULS:
						filter = System.Environment.MachineName.ToLower();
						break;
					case LogFileType.XcAdmin:
						filter = "xcadmin";
						break;
				}

				List<String> fileList = GetLogFileList(farmGuid,type);
				if (fileList != null && fileList.Count > 0)
				{
					// File.Exists drops paths removed since the listing; Created and LastModified
					// come from GetFileTime.
					var files = from file in fileList
								where File.Exists(file)
								let fi = new FileInfo(file)
								where fi.Name.ToLower().StartsWith(filter)
								select new LogFile
								{
									LogName = fi.Name,
									LogFullName = fi.FullName,
									LogType = type,
									Created = GetFileTime(fi, true),
									LastModified = GetFileTime(fi, false)
								};
					// files is a deferred query, so Count() and ToList() each evaluate it and
					// check the disk again.
					if (files != null && files.Count() > 0)
					{
						logFiles = files.ToList().Cast<ILogFile>().ToList();
					}
				}
			});
			return logFiles;
		}

		/// <summary>
		/// Lists top-level "*.log" files in the type's folder. A missing folder, or a type with no
		/// folder, gives an empty list; an exception gives null.
		/// </summary>
		public static List<String> GetLogFileList(Guid farmGuid, LogFileType type)
		{
			try
			{
				List<String> files = new List<string>();
				xcSecurity.RunWithElevatedPrivileges(() =>
				{
					String logLocation = GetLogLocation(farmGuid, type);
					if (Directory.Exists(logLocation))
					{
						String uleExtension = "*" + logExtension;
						foreach (var file in Directory.GetFiles(logLocation, uleExtension))
						{
							if (File.Exists(file))
							{
								files.Add(file);
							}
						}
					}
				});
				return files;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Other types give String.Empty; the ULS and IIS lookups may also return null, which
		/// Directory.Exists in GetLogFileList treats as a missing folder.
		/// </summary>
		public static String GetLogLocation(Guid farmGuid, LogFileType type)
		{
			String logLocation = String.Empty;
			switch (type)
			{
				case LogFileType.ULS:
					logLocation = GetULSLogLocation();
					break;
				case LogFileType.XcAdmin:
					logLocation = GetXcAdminLogLocation();
					break;
				case LogFileType.IIS:
					logLocation = GetIISLogLocation();
					break;
			}
			return logLocation;
		}

		public static LogFileType GetLogFileType(Guid farmGuid)
		{
			return LogFileType.XcAdmin;
		}

		public static void GetULSLogsOnEachWebFrontEnd()
		{
			var allServers = SPFarm.Local.Servers;
			if (allServers != null && allServers.Count > 0)
			{
				foreach (SPServer server in allServers)
				{
					var roles = server.Role;
				}
			}
		}

        /// <summary>
        /// Expands environment variables in SharePoint's configured diagnostics log path, such as a
        /// leading %CommonProgramFiles%, and returns the full path only if the folder exists;
        /// otherwise it returns empty, or null on an exception.
        /// </summary>
        private static String GetULSLogLocation()
        {
            try
            {
                String logLocation = String.Empty;
                String baseLogDirectory = System.Environment.ExpandEnvironmentVariables(SPDiagnosticsService.Local.LogLocation);

                if (Directory.Exists(baseLogDirectory))
                {
                    DirectoryInfo logDirInfo = new DirectoryInfo(baseLogDirectory);
                    logLocation = logDirInfo.FullName;
                }
                return logLocation;
            }
            catch (Exception)
            {
                return null;
            }
        }

		/// <summary>
		/// Calls GetXcAdminLogHardWay only when the first lookup yields null or empty.
		/// </summary>
		private static String GetXcAdminLogLocation()
		{
			String logLocation = GetXcAdminLogSimpleWay();
			if (String.IsNullOrEmpty(logLocation))
			{
				logLocation = GetXcAdminLogHardWay();
			}
			return logLocation;
		}

		/// <summary>
		/// Inside a web request, looks for the "log" folder under the application root from
		/// MapPath("~"); outside one, under the SharePoint setup path
		/// TEMPLATE\LAYOUTS\Belvovan\log. Returns the full path if the folder exists, empty if not,
		/// and null on an exception.
		/// </summary>
		private static String GetXcAdminLogSimpleWay()
		{
			try
			{
				String logLocation = String.Empty;

				if (HttpContext.Current != null)
				{
					String baseLogDirectory = HttpContext.Current.Server.MapPath("~");

					if (!String.IsNullOrEmpty(baseLogDirectory))
					{
						// For example "C:\inetpub\app" becomes "C:\inetpub\app\log".
						baseLogDirectory = AddEndSlashIfNeeded(baseLogDirectory) + logDirectory;
						if (Directory.Exists(baseLogDirectory))
						{
							DirectoryInfo logDirInfo = new DirectoryInfo(baseLogDirectory);
							logLocation = logDirInfo.FullName;
						}
					}
				}
				else
				{
					String baseLogDirectory = Microsoft.SharePoint.Utilities.SPUtility.GetGenericSetupPath("TEMPLATE\\LAYOUTS\\Belvovan\\" + logDirectory);

					if (!String.IsNullOrEmpty(baseLogDirectory) && Directory.Exists(baseLogDirectory))
					{
						DirectoryInfo logDirInfo = new DirectoryInfo(baseLogDirectory);
						logLocation = logDirInfo.FullName;
					}
				}
				return logLocation;
			}
			catch (Exception)
			{
				return null;
			}
		}

		private static String GetXcAdminLogHardWay()
		{
			String xcadminLog = String.Empty;

			return xcadminLog;
		}

		/// <summary>
		/// Passes the local machine name, so only the first site's LogFileDirectory from the
		/// metabase is returned; null on failure.
		/// </summary>
		private static String GetIISLogLocation()
		{
			try
			{
				return IISLogEntryHelper.getIISLogFIleLocation(System.Environment.MachineName);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// The list is assigned inside the delegate; an exception returns null instead of the empty
		/// list.
		/// </summary>
		public static List<IISSite> GetIISSites()
		{
			var sites = new List<IISSite>();
			try
			{
				xcSecurity.RunWithElevatedPrivileges(() =>
				{
					sites = IISLogEntryHelper.getSites(System.Environment.MachineName);
				});
			}
			catch (Exception ex)
			{
				return null;
			}
			return sites;
		}

		/// <summary>
		/// Same pattern as GetIISSites: an exception returns null, and an unknown site gives an
		/// empty list.
		/// </summary>
		public static List<IISSiteLog> getSiteLogFiles(String sitename)
		{
			var logs = new List<IISSiteLog>();
			try
			{
				xcSecurity.RunWithElevatedPrivileges(() =>
				{
					logs = IISLogEntryHelper.getSiteLogFiles(System.Environment.MachineName, sitename);
				});
			}
			catch (Exception ex)
			{
				return null;
			}
			return logs;
		}

		/// <summary>
		/// Uses a backslash if the path contains one, else a forward slash; a path with neither is
		/// returned unchanged because EndsWith("") is true. For example "C:\site" gives "C:\site\"
		/// and "a/b" gives "a/b/".
		/// </summary>
		private static String AddEndSlashIfNeeded(String path)
		{
			String slash = String.Empty;
			if (path.Contains("\\"))
			{
				slash = "\\";
			}
			else if (path.Contains("/"))
			{
				slash = "/";
			}
			if (!path.EndsWith(slash))
			{
				return path = path + slash;
			}
			return path;
		}

		/// <summary>
		/// early picks the earliest of creation, last-access and last-write time, otherwise the
		/// latest; created 10:00, accessed 12:00 and written 11:00 give 10:00 or 12:00.
		/// </summary>
		private static DateTime GetFileTime(FileInfo fInfo, bool early)
		{
			List<DateTime> times = new List<DateTime> { fInfo.CreationTime, fInfo.LastAccessTime, fInfo.LastWriteTime };
			return early ? times.Min<DateTime>() : times.Max<DateTime>();
		}
    }
}
