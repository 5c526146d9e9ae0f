/*
 * Describes one log entry as settable properties. Process, thread, product, category, event and
 * level fields sit alongside web request fields such as method, URI parts, status codes, byte
 * counts and time taken.
 */
using System;
using System.Net;

namespace Belvovan.Core.Logic.CPLog
{
    public interface ICPLogContent
    {
        DateTime Timestamp { get; set; }

        string Process { get; set; }

        string Thread { get; set; }

        string Product { get; set; }

        string Category { get; set; }

        string EventID { get; set; }

        string Level { get; set; }

        string Message { get; set; }

        string Correlation { get; set; }

        /// <summary>
        /// SourceIpAddress and ClientIpAddress are kept apart and typed as IPAddress, so text must
        /// be parsed before it is assigned.
        /// </summary>
        IPAddress SourceIpAddress { get; set; }

        string Method { get; set; }

        string UriStem { get; set; }

        string UriQuery { get; set; }

        int Port { get; set; }

        string Username { get; set; }

        IPAddress ClientIpAddress { get; set; }

        string UserAgent { get; set; }

        string Referrer { get; set; }

        string HttpStatus { get; set; }

        string ProtocolSubstatus { get; set; }

        string SystemErrorCodes { get; set; }

        int ServerSentBytes { get; set; }

        int ServerReceivedBytes { get; set; }

        int TimeTaken { get; set; }
    }
}
