using System;
using System.Text;

namespace Brabefen.Cloud.Core.Interfaces
{
    /// <summary>
    ///     Activity ownership expired while processing
    /// </summary>
    /// <remarks>
    ///     This serves as faster failure mechanism in cases where the activity is already complete and has
    ///     let its lease expire at the end of processing.
    /// </remarks>
    public class ActivityLeaseExpiredException : Exception
    {
        /// <summary>
        ///     Creates a new instance of <see cref="ActivityLeaseExpiredException" />
        /// </summary>
        public ActivityLeaseExpiredException(string correlationId, DateTime expiration, Uri activityUrl)
        {
            // A null correlation id throws here, so callers must always pass one; the parameter is
            // never checked.
            CorrelationId = correlationId;
            // Only an id of the form "guid@suffix" sets JobId, and its prefix must parse as a Guid
            // or the constructor throws; without "@" JobId stays Guid.Empty.
            if (correlationId.Contains("@")) JobId = new Guid(correlationId.Split('@')[0]);

            Expiration = expiration;
            ActivityUrl = activityUrl;
        }

        /// <summary>
        ///     Map job correlation identifier
        /// </summary>
        public Guid JobId { get; }

        /// <summary>
        ///     Broadcast or activity correlation identifier
        /// </summary>
        public string CorrelationId { get; }

        /// <summary>
        ///     Date the lease expired at
        /// </summary>
        public DateTime Expiration { get; }

        /// <summary>
        ///     Url of <see cref="Broadcast" /> or <see cref="Activity" /> lease that expired
        /// </summary>
        public Uri ActivityUrl { get; }

        /// <summary>
        ///     Displays the <see cref="Exception" /> as it is displayed by .NET <seealso cref="Exception" />
        /// </summary>
        /// <returns>String representation of the <see cref="Exception" /></returns>
        public override string ToString()
        {
            var exString = new StringBuilder();
            // The layout mirrors the default exception text, so logs keep the type, message and
            // fields before the inner exception and stack trace.
            exString.AppendLine($"{GetType().Name}: {Message}");
            exString.AppendLine($"{nameof(CorrelationId)}={CorrelationId}");
            exString.AppendLine($"{nameof(JobId)}={JobId}");
            exString.AppendLine($"{nameof(Expiration)}={Expiration}");
            exString.AppendLine($"{nameof(ActivityUrl)}={ActivityUrl}");
            if (InnerException != null)
            {
                // The inner exception is printed before this exception's own stack trace, as the
                // default format does.
                exString.AppendLine($" ---> {InnerException}");
                exString.AppendLine("End of inner excepton stack trace");
            }

            exString.Append(StackTrace);
            return exString.ToString();
        }
    }
}
