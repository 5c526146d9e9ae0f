using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Net;
using System.IO;
using System.DirectoryServices;
using System.Data;
using System.Reflection;


namespace Belvovan.Core.Logic.CPLog
{
	public static class IISLogEntryHelper
	{

		/// <summary>
		/// Kinds of W3C log column; a field's position in the header decides which IISLogEntry
		/// property receives the value at that position in each line. Unkown, ComputerName,
		/// SiteName and cs_host are recognised but not stored.
		/// </summary>
		private enum EntryValue
		{
			date,
			time,
			s_ip,
			cs_method,
			cs_uri_stem,
			cs_uri_query,
			s_port,
			cs_username,
			c_ip,
			csUser_Agent,
			csReferer,
			sc_status,
			sc_substatus,
			sc_win32_status,
			sc_bytes,
			cs_bytes,
			TimeTaken,
			Unkown,
			ComputerName,
			SiteName,
			cs_host
		}

		/// <summary>
		/// Returns the LogFileDirectory of the first IIsWebServer child under w3svc, so when there
		/// are several sites only one site's setting is used; returns an empty string when no site
		/// is found.
		/// </summary>
		public static String getIISLogFIleLocation(String serverName)
		{
			String IISLogFileLocation = "";

			DirectoryEntry w3svc = new DirectoryEntry(string.Format("IIS://{0}/w3svc", serverName));
			foreach (DirectoryEntry site in w3svc.Children)
			{
				if (site.SchemaClassName == "IIsWebServer")
				{
					IISLogFileLocation = site.Properties["LogFileDirectory"][0].ToString();
					break;
				}

			}
			return IISLogFileLocation;
		}

		/// <summary>
		/// Lists each IIsWebServer under w3svc, taking ServerComment as the display name and the
		/// metabase name as the value that getSiteLogFiles later matches against.
		/// </summary>
		public static List<IISSite> getSites(String serverName)
		{
			List<IISSite> sites = new List<IISSite>();

			DirectoryEntry w3svc = new DirectoryEntry(string.Format("IIS://{0}/w3svc", serverName));
			foreach (DirectoryEntry site in w3svc.Children)
			{
				if (site.SchemaClassName == "IIsWebServer")
				{
					var iisSite = new IISSite();
					iisSite.SiteName = site.Properties["ServerComment"][0].ToString();
					iisSite.SiteValue = site.Name;
					sites.Add(iisSite);
				}

			}
			return sites;
		}

		/// <summary>
		/// Finds the site whose metabase name equals sitename ignoring case, and lists every entry
		/// of LogFileDirectory\w3svc&lt;name&gt;, files and subdirectories alike; for example site
		/// "1" with directory "C:\logs" gives "C:\logs\w3svc1". An unknown site or an unreadable
		/// directory gives an empty list.
		/// </summary>
		public static List<IISSiteLog> getSiteLogFiles(String serverName, String sitename)
		{
			List<IISSiteLog> logFiles = new List<IISSiteLog>();

			DirectoryEntry w3svc = new DirectoryEntry(string.Format("IIS://{0}/w3svc", serverName));
			String siteDirectory = "";
			String siteLogDirectory = "";
			foreach (DirectoryEntry site in w3svc.Children)
			{
				if ((site.SchemaClassName == "IIsWebServer") && (site.Name.ToLower() == sitename.ToLower()))
				{
					siteLogDirectory = "w3svc" + site.Name;
					siteDirectory =   site.Properties["LogFileDirectory"][0].ToString();
					
					break;
				}

			}
			if (!String.IsNullOrEmpty(siteDirectory))
			{
				//Construct Path to get files for site.
				DirectoryInfo dir =
					new DirectoryInfo(siteDirectory + "\\" + siteLogDirectory);
				FileSystemInfo[] fList =null;
				try
				{
					// A missing or inaccessible directory throws here; the empty catch leaves
					// fList null, so the result stays empty.
					fList = dir.GetFileSystemInfos();
				}
				catch
				{ 
				}
				
				//Iterate through the contents of the directory
				//and copy the .log names and full paths.
				if (fList != null)
				{
					foreach (FileSystemInfo fsInfo in fList)
					{
						var log = new IISSiteLog();
						log.LogName = fsInfo.Name;
						log.LogValue = fsInfo.FullName;
						logFiles.Add(log);
					}
				}
			}
			return logFiles;
		}

		/// <summary>
		/// Joins folder, site subfolder and file name with backslashes, then parses as the overload
		/// below does.
		/// </summary>
		public static DataTable CreateDataSource(String logfilepath, String sitename,String logfile, String filterUser, String filterdate)
		{
			return CreateDataSource(logfilepath + "\\" + sitename + "\\" + logfile, filterUser, filterdate);
		}

		/// <summary>
		/// Lines are parsed from last to first, so the returned rows are newest first. filterUser
		/// matches cs-username ignoring case and filterdate matches the entry's date; an empty
		/// filter is not applied. An unreadable file returns an empty table, while a file whose
		/// lines all fail or are filtered out gets null from SetIISLogEntryDetails.
		/// </summary>
		public static DataTable CreateDataSource(String logfilefullpath, String filterUser, String filterdate)
		{

			int totallines = 0;
			DataTable resultEntrys = new DataTable();
			try
			{
				// FileShare.ReadWrite lets the file be read while IIS still has it open for
				// writing.
				FileStream fs = new FileStream(logfilefullpath
					, System.IO.FileMode.Open
					, System.IO.FileAccess.Read,
					FileShare.ReadWrite);
				StreamReader sr = new StreamReader(fs);
				string entireLogContent = sr.ReadToEnd();
				sr.Close();
				fs.Close();

				// A final newline yields one empty last element, which fails the field-count check
				// in CreateIISLogEntry and is dropped.
				var lines = entireLogContent.Split(Convert.ToChar("\n"));
				//Format of IIS log:  Line0: Metabase version
				//					  Line1: Start of logging time
				//					  Line3: Field information
				//					  Line4: Start of log information
				Dictionary<int, EntryValue> interpretation = GetLogColumns(lines[3]);
				List<IISLogEntry> logs = new List<IISLogEntry>();
				// Starts at the last index and stops before index 3, so the header and the lines
				// above it are never parsed; with 6 elements, indices 5 and 4 are read.
				totallines = lines.Length - 1;
				//Parsing the logs from end to beginning
				for (; totallines > 3; totallines--)
				{
					try
					{
						// Null means the line's value count differed from the header's field count
						// or a value failed to parse.
						IISLogEntry entry = CreateIISLogEntry(lines[totallines], interpretation);
						if (entry != null)
						{
							bool inc = true;
							if (!String.IsNullOrEmpty(filterUser))
							{
								// An entry without a username, such as one from a log with no
								// cs-username column, throws here and the catch below drops that
								// line.
								if (filterUser.ToLower() != entry.Username.ToLower())
								{
									inc = false;
								}
							}
							if (!String.IsNullOrEmpty(filterdate))
							{
								// filterdate is parsed with the current culture on every line; if
								// it cannot be parsed, every line throws and is dropped.
								if (DateTime.Parse(filterdate).Date != entry.LogDate.Date)
								{
									inc = false;
								}
							}
							if (inc)
							{
								logs.Add(entry);
							}
						}
					}
					catch
					{ }
				}
				resultEntrys = SetIISLogEntryDetails(logs);
			}
			catch (Exception ex)
			{
			}
			return resultEntrys;
		}
		
		/// <summary>
		/// Returns null unless the line has exactly as many space-separated values as the header
		/// has fields, so blank lines and "#" comment lines are normally rejected; any value that
		/// fails to parse also makes the whole line null.
		/// </summary>
		private static IISLogEntry CreateIISLogEntry(String line, Dictionary<int, EntryValue> interpretation)
		{
			IISLogEntry entry = new IISLogEntry();

			string[] entryPieces =
				line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

			if (entryPieces.Count() != interpretation.Count)
			{
				return null;
			}
			
			for (int n = 0; n < entryPieces.Length; n++)
			{
				try
				{
					var val = entryPieces[n];
					switch (interpretation[n])
					{
						case EntryValue.date:
							// A "-" date becomes DateTime.MinValue; any other value must be
							// exactly yyyy-MM-dd.
							entry.LogDate =
								(val == "-")
								? DateTime.MinValue
								: DateTime.ParseExact(
									val,
									"yyyy-MM-dd",
									CultureInfo.InvariantCulture);
							entry.LogDate = entry.LogDate.Date;
							break;
						case EntryValue.time:
							entry.LogTime =
								(val == "-")
								? DateTime.MinValue
								: DateTime.ParseExact(
									val,
									"HH:mm:ss",
									CultureInfo.InvariantCulture);

							// Keeps only the time of day, on 0001-01-01, so that DateTimeUTC can
							// join it with LogDate.
							entry.LogTime = new DateTime(1, 1, 1, entry.LogTime.Hour, entry.LogTime.Minute, entry.LogTime.Second);
							break;
						case EntryValue.s_ip:
							// IPAddress.Parse throws on "-", so a line without a server IP is
							// dropped; the same holds for the Int32.Parse fields below.
							entry.SourceIpAddress = IPAddress.Parse(val);
							break;
						case EntryValue.cs_method:
							entry.Method = val;
							break;
						case EntryValue.cs_uri_stem:
							entry.UriStem = val;
							break;
						case EntryValue.cs_uri_query:
							entry.UriQuery = val;
							break;
						case EntryValue.s_port:
							entry.Port = Int32.Parse(val);
							break;
						case EntryValue.cs_username:
							entry.Username = val;
							break;
						case EntryValue.c_ip:
							entry.ClientIpAddress = IPAddress.Parse(val);
							break;
						case EntryValue.csUser_Agent:
							// Spaces in the user agent appear as "+" in the log; this restores
							// them, so "Mozilla/5.0+(Windows)" becomes "Mozilla/5.0 (Windows)".
							entry.UserAgent = val.Replace("+", " ");
							break;
						case EntryValue.csReferer:
							entry.Referrer = val;
							break;
						case EntryValue.sc_status:
							entry.HttpStatus = val;
							break;
						case EntryValue.sc_substatus:
							entry.ProtocolSubstatus = val;
							break;
						case EntryValue.sc_win32_status:
							entry.SystemErrorCodes = val;
							break;
						case EntryValue.sc_bytes:
							entry.ServerSentBytes = Int32.Parse(val);
							break;
						case EntryValue.cs_bytes:
							entry.ServerReceivedBytes = Int32.Parse(val);
							break;
						case EntryValue.TimeTaken:
							entry.TimeTaken = Int32.Parse(val);
							break;
					}

				}
				catch (Exception ex)
				{
					return null;
				}
			}
			return entry;
		}

		/// <summary>
		/// Builds one column per public property of the first entry's type, the computed
		/// DateTimeUTC and DateTimeLocalTime included, then copies each entry's values by property
		/// name. An empty list throws on IISLogEntryList[0]; like any other failure, this prints
		/// the exception and returns null.
		/// </summary>
		public static DataTable SetIISLogEntryDetails(List<IISLogEntry> IISLogEntryList)
		{
			DataTable resultEntrys = new DataTable();
			try
			{
				resultEntrys.TableName = "IISLogEntrys";
				foreach (var p in IISLogEntryList[0].GetType().GetProperties())
				{
					resultEntrys.Columns.Add(new DataColumn() { ColumnName = p.Name, DataType = p.PropertyType });
				}
				foreach (var li in IISLogEntryList)
				{
					DataRow dr = resultEntrys.NewRow();
					foreach (var p in li.GetType().GetProperties())
					{
						dr[p.Name] = li.GetType().GetProperty(p.Name).GetValue(li, null);
					}
					resultEntrys.Rows.Add(dr);
				}
				return resultEntrys;
			}
			catch (Exception ex) {
				Console.WriteLine(ex.ToString());
				return null;
			
			}

		}

		/// <summary>
		/// Strips the "#Fields:" prefix and maps each field's position to its kind; for example
		/// "#Fields: date time s-ip" gives 0→date, 1→time, 2→s_ip. The map's count is what
		/// CreateIISLogEntry compares each line's value count against.
		/// </summary>
		private static Dictionary<int, EntryValue> GetLogColumns(String line)
		{
			Dictionary<int, EntryValue> colInfo = new Dictionary<int, EntryValue>();

			line = line.Replace("#Fields:", String.Empty).Trim();
			string[] fields =
				line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

			for (int i = 0; i < fields.Count(); i++)
			{
				colInfo.Add(i, ParseFieldName(fields[i]));
			}
			return colInfo;
		}

		/// <summary>
		/// Matches field names exactly and case-sensitively; any unlisted name maps to Unkown,
		/// which still takes up a position, so the columns after it keep their indices.
		/// </summary>
		private static EntryValue ParseFieldName(String fieldName)
		{
			switch (fieldName)
			{
				case "date":
					return EntryValue.date;

				case "time":
					return EntryValue.time;

				case "s-ip":
					return EntryValue.s_ip;

				case "cs-method":
					return EntryValue.cs_method;

				case "cs-uri-stem":
					return EntryValue.cs_uri_stem;

				case "cs-uri-query":
					return EntryValue.cs_uri_query;

				case "s-port":
					return EntryValue.s_port;

				case "cs-username":
					return EntryValue.cs_username;

				case "c-ip":
					return EntryValue.c_ip;

				case @"cs(User-Agent)":
					return EntryValue.csUser_Agent;

				case @"cs(Referer)":
					return EntryValue.csReferer;

				case "sc-status":
					return EntryValue.sc_status;

				case "sc-substatus":
					return EntryValue.sc_substatus;

				case "sc-win32-status":
					return EntryValue.sc_win32_status;

				case "sc-bytes":
					return EntryValue.sc_bytes;

				case "cs-bytes":
					return EntryValue.cs_bytes;

				case "time-taken":
					return EntryValue.TimeTaken;
				case "s-computername":
					return EntryValue.ComputerName;
				case "s-sitename":
					return EntryValue.SiteName;
				case "cs-host":
					return EntryValue.cs_host;
				default:
					return EntryValue.Unkown;
			}
		}
	}

}
