using System;
using System.Net;
using System.DirectoryServices;

namespace Belvovan.Core.Logic.CPLog
{
	/// <summary>
	/// One line of a W3C-format web server log. Date and time are kept apart as they appear in
	/// separate fields.
	/// </summary>
	public class IISLogEntry
	{
		
		// date (UTC)
		public DateTime LogDate { get; set; }

		// time (UTC)
		public DateTime LogTime { get; set; }

		// date & time (UTC)
		public DateTime DateTimeUTC 
		{ 
			// Joins the date part of LogDate with the time of day of LogTime; any fraction of a
			// second is dropped.
			get
			{
				return new DateTime(LogDate.Year
									, LogDate.Month
									, LogDate.Day
									, LogTime.Hour
									, LogTime.Minute
									, LogTime.Second
									);
			}
		}

		// date & time (local time)
		public DateTime DateTimeLocalTime
		{
			//Convert IIS log entry's time format to local time
			get
			{
				// The value is marked as UTC before converting, because the built DateTime has an
				// unspecified kind.
				return DateTime.SpecifyKind(DateTimeUTC, DateTimeKind.Utc).ToLocalTime();
			}
		}

		// the IP address of the machine being logged
		public IPAddress SourceIpAddress { get; set; }

		// requested action, for example, a GET method
		public String Method { get; set; }

		// target of the action, for example, index.htm
		public String UriStem { get; set; }

		// any query the client attempted
		public String UriQuery { get; set; }

		// the port number that the client is using
		public int Port { get; set; }

		// username of authenticated site visitor; user name portion of
		// 'domain\username' or hyphen, to indicate an anonymous user
		public String Username { get; set; }

		// IP address of the client that made the request
		public IPAddress ClientIpAddress { get; set; }

		// browser type that the client used
		public String UserAgent { get; set; }

		// site that linked the client to this site
		public String Referrer { get; set; }

		// HTTP status of the action; for example, the value 200, which indicates
		// the action was successful
		public String HttpStatus { get; set; }

		// HTTP substatus error code; for example, 64 indicates client's IP
		// address was denied
		public String ProtocolSubstatus { get; set; }

		// Windows status code; for example, the value 5 indicates that the
		// requesting the user did not have proper access as specified by the
		// administrator
		public String SystemErrorCodes { get; set; }

		// the number of bytes the server sent
		public int ServerSentBytes { get; set; }

		// the number of bytes the server received
		public int ServerReceivedBytes { get; set; }

		// the duration, in milliseconds, of the action
		public int TimeTaken { get; set; }
	}
}
