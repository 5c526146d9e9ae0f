/*
 * Serializable record for one parsed log line that holds ULS-style fields (timestamp, process,
 * thread, product, category, event ID, level, message, correlation) and IIS request fields in one
 * type. ULSLog fills it through ULSLogMap, and LogCommon.ToDataSet copies only the ULS-style
 * fields into its table.
 */
using System;

using System.ComponentModel;

namespace Belvovan.Core.Logic.CPLog
{
	[Serializable]
	public class CPLogContent : ICPLogContent
	{
		public DateTime Timestamp { get; set; }
        public String Process { get; set; }
        public String Thread { get; set; }
        public String Product { get; set; }
        public String Category { get; set; }
        public String EventID { get; set; }
        public String Level { get; set; }
        public String Message { get; set; }
        public String Correlation { get; set; }
		public System.Net.IPAddress SourceIpAddress { get; set; }
		public String Method { get; set; }
		public String UriStem { get; set; }
		public String UriQuery { get; set; }
		public int Port { get; set; }
		public String Username { get; set; }
		public System.Net.IPAddress ClientIpAddress { get; set; }
		public String UserAgent { get; set; }
		public String Referrer { get; set; }
		public String HttpStatus { get; set; }
		public String ProtocolSubstatus { get; set; }
		public String SystemErrorCodes { get; set; }
		public int ServerSentBytes { get; set; }
		public int ServerReceivedBytes { get; set; }
		public int TimeTaken { get; set; }
	}
}
